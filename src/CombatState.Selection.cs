/*
 * Selection and movement helpers for combat: one-pass random pickers that choose a unit, tile or
 * list item for AI card effects, and coroutines that let the player pick cards, a unit, a unit
 * type or a tile through temporary on-screen messages and buttons. The player coroutines leave
 * their outcome in shared fields (lastPlayerSelectedCards, lastPlayerSelectedUnit,
 * lastPlayerSelectedUnitType, lastPlayerSelectedTile), which callers read after yielding on them.
 * The Stop methods end a running unit or tile selection by setting flags that those loops poll.
 * SwapPlaces shows the pattern: a phase loop takes two units from PlayerSelectUnit or from the
 * random pickers, then rotates and moves them frame by frame. MoveUnits first gathers every pushed
 * unit and then steps them until MoveUnitsOneFrame reports completion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class CombatState : GameState
{
#region Move Units
	/// <summary>
	/// Coroutine that pushes each idle, filtered candidate one step in direction. It collects every
	/// unit that must move before any of them is advanced. direction is cast to int per axis, so it
	/// should hold whole-tile steps such as (1,0).
	/// </summary>
	IEnumerator MoveUnits(List<Unit> candidates, Predicate<Unit> unitFilter, Vector2 direction, bool canPushPlayerUnits, bool canPushNonPlayerUnits)
	{
        // First gather all units that need to move
        int previousListCount = -1;
        List<Unit> unitsToMove = new List<Unit>();
        // Repeats full passes over the candidates until a pass adds nothing to unitsToMove.
        // Starting previousListCount at -1 forces at least one pass even though the list starts
        // empty. Example: a list that grows to 2, then 3, then stays at 3 stops after the third
        // pass.
        while(previousListCount < unitsToMove.Count) {
            previousListCount = unitsToMove.Count;
            foreach (Unit unit in candidates) {
                // Only units not already moving that pass unitFilter (null accepts all) act as
                // pushers. Each TryPushUnits call gets the shared unitsToMove list to record what
                // it pushes.
                if (!unit.isMoving) {
                    if (unitFilter == null || unitFilter(unit)) {
                        TryPushUnits(
                            (int)unit.currentTile.tileArrayCoordinates.x,
                            (int)unit.currentTile.tileArrayCoordinates.y,
                            (int)direction.x,
                            (int)direction.y,
                            isThePusher: true,
                            canPushPlayerUnits: canPushPlayerUnits,
                            canPushNonPlayerUnits: canPushNonPlayerUnits,
                            pushedUnits: unitsToMove
                        );
                    }
                }
            }
        }

        // Then start processing them
        while (!MoveUnitsOneFrame(unitsToMove)) {
            // MoveUnitsOneFrame returns true once the collected units are done, so the coroutine
            // ends on the frame that finishes the movement.
            yield return null;
        }
	}
	#endregion

    #region Card selecting related methods
    /// <summary>
    /// Builds a predicate bound to the given tile. It accepts a tile t only when t is an orthogonal
    /// neighbour holding a swordsman-type unit whose playerUnit matches the argument.
    /// </summary>
    Predicate<Tile> HasFriendlyAdjacentSwordman(Tile tile, bool playerUnit)
    {
        return delegate(Tile t) {

            // 1. is next to us
            Vector2 difference = t.tileArrayCoordinates - tile.tileArrayCoordinates;
            // Manhattan distance. Exactly 1 means directly left, right, above or below, so
            // diagonal tiles (distance 2) and the tile itself (0) fail.
            float distanceFromTile = Mathf.Abs(difference.x) + Mathf.Abs(difference.y);
            
            // 2. has a unit
            bool tileHasSwordman =
                distanceFromTile == 1 &&
                t.unitOnThisTile != null &&
                swordsmanTypes.Contains(t.unitOnThisTile.type) &&
                t.unitOnThisTile.playerUnit == playerUnit;

            // 3. it is a swordsman from same side
            return tileHasSwordman;
        };
    }

    /// <summary>
    /// Picks one element that passes filter (null accepts all) in a single pass, without counting
    /// matches first. Each match has an equal chance. Returns defaultValue when nothing matches,
    /// including for an empty list.
    /// </summary>
    T SelectRandomFromList<T>(List<T> list, Predicate<T> filter, T defaultValue = default(T))
    {
        int selectionWeight = 0;
        T selectedValue = defaultValue;

        foreach (T value in list) {
            if (filter == null || filter(value)) {
                // Reservoir sampling: the n-th match replaces the current pick with probability
                // 1/n, because Random.Range with int bounds excludes the maximum. With three
                // matches the third wins 1/3, the second survives 1/2 × 2/3 = 1/3, and the first 1
                // × 1/2 × 2/3 = 1/3.
                if (UnityEngine.Random.Range(0, ++selectionWeight) == 0) {
                    selectedValue = value;
                }
            }
        }

        return selectedValue;
    }

    /// <summary>
    /// Same one-pass, equal-chance pick as SelectRandomFromList, run over every cell of the
    /// combatTiles grid. Returns null when no tile passes the filter.
    /// </summary>
    Tile SelectRandomTile(Predicate<Tile> tileFilter)
    {
        int selectionWeight = 0;
        Tile selectedTile = null;
        Tile[,] array = combatTiles;
        // Dimension 0 is x and dimension 1 is y, matching the [x,y] indexing used throughout.
        int arrayLength = array.GetLength(0);
        int arrayHeight = array.GetLength(1);
        for (int x = 0; x < arrayLength; x++) {
            for (int y = 0; y < arrayHeight; y++) {
                Tile tile = array[x,y];
                if (tileFilter == null || tileFilter(tile)) {
                    if (UnityEngine.Random.Range(0, ++selectionWeight) == 0) {
                        selectedTile = tile;
                    }
                }
            }
        }
        return selectedTile;
    }

    /// <summary>
    /// Checks how many tiles inside the given area
    /// are valid to be selected by the player.
    /// </summary>
    /// <returns>Number of valid tiles.</returns>
    /// <param name="tileFilter">Tiles validator.</param>
    /// <param name="minX">Min x, inclusive.</param>
    /// <param name="maxX">Max x, inclusive.</param>
    /// <param name="minY">Min y, inclusive.</param>
    /// <param name="maxY">Max y, inclusive.</param>
    int CountTiles(Predicate<Tile> tileFilter, int minX, int maxX, int minY, int maxY)
    {
        int count = 0;
        // The inclusive bounds may reach past the grid; IsValidCombatCoordinate drops those
        // coordinates so they are never counted. Example: x 2..2 and y 0..1 checks at most two
        // tiles.
        for (int x = minX; x <= maxX; x++) {
            for (int y = minY; y <= maxY; y++) {
                if (IsValidCombatCoordinate(x, y)) {
                    var tile =  combatTiles[x,y];
                    if (tileFilter == null || tileFilter(tile)) {
                        ++count;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Selects tile with uniform rdistribution from given area
    /// instead of just selecting any valid tile from the combat tiles.
    /// </summary>
    /// <returns>The random tile.</returns>
    /// <param name="tileFilter">Tiles validator.</param>
    /// <param name="minX">Min x, inclusive.</param>
    /// <param name="maxX">Max x, inclusive.</param>
    /// <param name="minY">Min y, inclusive.</param>
    /// <param name="maxY">Max y, inclusive.</param>
    Tile SelectRandomTile(Predicate<Tile> tileFilter, int minX, int maxX, int minY, int maxY)
    {
        int selectionWeight = 0;
        Tile selectedTile = null;
        // Unlike CountTiles, this indexes combatTiles with no coordinate check, so callers must
        // keep the inclusive bounds inside the grid. Every matching tile in the rectangle is
        // equally likely by the same replace-with-1/n rule. Returns null when none match.
        for (int x = minX; x <= maxX; x++) {
            for (int y = minY; y <= maxY; y++) {
                Tile tile = combatTiles[x,y];
                if (tileFilter == null || tileFilter(tile)) {
                    if (UnityEngine.Random.Range(0, ++selectionWeight) == 0) {
                        selectedTile = tile;
                    }
                }
            }
        }
        return selectedTile;
    }

    /// <summary>
    /// Equal-chance pick among candidates that pass unitFilter (null accepts all). Returns null
    /// when none pass or the list is empty.
    /// </summary>
    Unit SelectRandomUnit(List<Unit> candidates, Predicate<Unit> unitFilter)
    {
        int selectionWeight = 0;
        Unit selectedUnit = null;
        foreach (Unit unit in candidates) {
            if (unitFilter == null || unitFilter(unit)) {
                if (UnityEngine.Random.Range(0, ++selectionWeight) == 0) {
                    selectedUnit = unit;
                }
            }
        }
        return selectedUnit;
    }
    /// <summary>
    /// Weighted pick: each passing unit with a positive weight is chosen with probability close to
    /// its share of the total weight. Units weighing zero or less are never chosen, and null is
    /// returned if none qualify.
    /// </summary>
    Unit SelectRandomUnitWithWeight(List<Unit> candidates, Predicate<Unit> unitFilter, Func<Unit,float> unitWeight)
    {
        Unit selectedUnit = null;
        float totalWeight = 0f;
        foreach (Unit unit in candidates) {
            if (unitFilter == null || unitFilter(unit)) {
                float weight = unitWeight(unit);
                if (weight > 0) {
                    totalWeight += weight;
                    // The running total already includes this unit, so it replaces the pick with
                    // chance about weight/totalWeight; float Random.Range includes both ends.
                    // Example: weights 1 then 3 give the second unit 3/4 and the first 1 × 1/4 =
                    // 1/4.
                    if (UnityEngine.Random.Range(0f, totalWeight) <= weight) {
                        selectedUnit = unit;
                    }
                }
            }
        }
        return selectedUnit;
    }

    /// <summary>
    /// Allows player to cancel selection by pressing cancel button. Isn't inside ArmyWindow
    /// component because ArmyWindow component is used in other windows too (for example
    /// in CombatRoundInfo window at debug mode).
    /// </summary>
    IEnumerator PlayerSelectCardsFromHand(int amountToSelect, string selectButtonText, Predicate<Card> canCardBeSelected, Func<int,string> selectionMessage, Func<int,string> selectLessCardsText = null, bool selectedCardsAreRemoved = false)
    {
		// Limits playable hand cards to those matching canCardBeSelected. The lists of cards
		// changed here and on the next line are kept so the end of the coroutine restores exactly
		// those cards.
		List<Card> changedPlayableCards = CardManager.Instance().UpdatePlayableCards(canCardBeSelected);
        List<Card> changedVisibleCards = CardManager.Instance().EnableVisibleCardsAndReturnChanged();
		
        // A fresh list per call, handed to CardManager below and watched by the loop. After Cancel
        // it is left null, so a cancel reads differently from an empty selection.
        lastPlayerSelectedCards = new List<Card>();

        bool pressedCancelButton = false;
        // selectionMessage receives the number of cards selected so far. It is called with 0 here
        // and called again whenever that count changes.
        UITextInstance message = Master.FONT1.addTextInstance(
            selectionMessage(0),
            0f,
            0f,
            1.2f * Master.uiScale2,
            5,
            Color.black,
            UITextAlignMode.Center,
            UITextVerticalAlignMode.Middle
        );
        message.positionFromTop(0.02f, 0f);

        UIButton cancelSelectBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
        cancelSelectBtn.addText(Master.FONT2, "Cancel", 0.7f * Master.uiScale2, Color.white);
        cancelSelectBtn.setSize(cancelSelectBtn.width * Master.uiScale, cancelSelectBtn.height * Master.uiScale2);
        cancelSelectBtn.positionFromBottom(0.14f, CardManager.BUTTON_MIDDLE_OFFSET - CardManager.BUTTON_EXTRA_OFFSET_TO_LEFT);
        cancelSelectBtn.hidden = true;
        cancelSelectBtn.text.hidden = true;
        master.FadeButton(cancelSelectBtn, true);
        // On cancel, each card already picked fades back in at its hand position, and then the
        // list is cleared and set to null. The flag ends the loop before its next Count read,
        // because the rest of that iteration only updates the fade.
        cancelSelectBtn.onTouchUpInside += delegate(UIButton a) {
            foreach (Card card in lastPlayerSelectedCards) {
                master.StartCoroutine(card.FadeInAtHandLocation());
            }
            pressedCancelButton = true;
            lastPlayerSelectedCards.Clear();
            lastPlayerSelectedCards = null;
        };
		
	    // Turns card selection mode on with the same list the loop watches. The call after the
	    // loop, with amount 0 and a null list, turns it off.
	    CardManager.Instance().SetSelectCardsMode(amountToSelect, canCardBeSelected, lastPlayerSelectedCards, selectButtonText, selectLessCardsText, selectedCardsAreRemoved);
        // Nonzero only while this selection runs; it is reset to 0 right after the loop.
        playerSelectCardsAmount = amountToSelect;

        float t = 0f;
        int previousCardsCount = 0;
        while(CardManager.Instance().SelectCardsModeActive() && !pressedCancelButton) {
            if (previousCardsCount != lastPlayerSelectedCards.Count) {
                message.text = selectionMessage(lastPlayerSelectedCards.Count);
                previousCardsCount = lastPlayerSelectedCards.Count;
            }

            yield return null;
            // t moves 4 per second toward 1, or toward 0 while a card is enlarged, so the message
            // fully fades in or out in a quarter second.
            t += ((CardManager.Instance().CardEnlarged ? -1 : 1) * Time.deltaTime * 4f);
            t = Mathf.Clamp01(t);
            // For an eased pulse value in 0..1, the factor stays between 0.8 and 1.0. At t = 1 the
            // message opacity therefore wavers between 80% and 100% instead of blinking off.
            float easingT = t * (0.8f + 0.2f * Easing.Sinusoidal.easeInOut(Mathf.PingPong(Time.time * 3f, 1f)));
            message.color = Color.Lerp(Color.clear, Color.white, easingT);
        }
        playerSelectCardsAmount = 0;
        // Cleanup order: selection mode is switched off, the temporary UI is destroyed, and then
        // the cards changed at the start get back their visibility and playability.
        CardManager.Instance().SetSelectCardsMode(0,null,null,selectButtonText,selectLessCardsText,selectedCardsAreRemoved);
        cancelSelectBtn.destroy();
        message.destroy();
        CardManager.Instance().ChangeVisibleCards(false, changedVisibleCards);
        CardManager.Instance().TogglePlayableCards(changedPlayableCards);
    }

    /// <summary>
    /// Sets the flag PlayerSelectUnit polls. The running selection ends on its next check and
    /// discards any chosen unit, as a cancel would.
    /// </summary>
    void StopPlayerSelectingUnit()
    {
        stopPlayerSelectingUnit = true;
    }

    /// <summary>
    /// Shows which player-owned units are valid and lets player select one of them.
    /// </summary>
    /// <param name="candidates">List of player units which can be selected.</param>
    /// <param name="unitFilter">Additional units validator.</param>
    /// <param name="selectionMessage">Text shown on screen when player can select a unit.</param>
    /// <returns>Coroutine.</returns>
    IEnumerator PlayerSelectUnit(List<Unit> candidates, Predicate<Unit> unitFilter, string selectionMessage)
    {
        // Read once at the start, so a profile change mid-selection does not affect this run. With
        // confirmation, a click only marks a unit and OK finishes; without it, the first click
        // that hits a unit finishes.
        bool requireOkConfirmation = Profile.selectingRequiresConfirmation;

        lastPlayerSelectedUnit = null;
        stopPlayerSelectingUnit = false;

        // Select units which are valid to be selected by the player
        var validCandidates = new List<Unit>();
        foreach (var unit in candidates) {
            if (unitFilter == null || unitFilter(unit)) {
                // During tutorial step 15 only the unit standing on tile (3,3) is offered. In any
                // other tutorial state except NONE nothing is offered, so validCandidates stays
                // empty.
                var stepAndTilePredicate =
                    (Tutorial.state == Tutorial.State.STEP_15 && unit.currentTile.tileArrayCoordinates == new Vector3(3,3,0));
                if (Tutorial.state == Tutorial.State.NONE ||
                    stepAndTilePredicate)
                {
                    validCandidates.Add(unit);
                    unit.ShowAsSelectable(true);
                }
            }
        }
        // With no valid candidates no UI is created and lastPlayerSelectedUnit stays null, which
        // SwapPlaces treats as a failed pick.
        if (validCandidates.Count > 0) {

            bool pressedOkButton = false;
            bool pressedCancelButton = false;
            UITextInstance message = Master.FONT1.addTextInstance(
                selectionMessage,
                0f,
                0f,
                1.2f * Master.uiScale2,
                5,
                Color.black,
                UITextAlignMode.Center,
                UITextVerticalAlignMode.Middle
            );
            message.positionFromTop(0.02f, 0f);

            UIButton cancelButton = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
            cancelButton.addText(Master.FONT2, "Cancel", 0.7f * Master.uiScale2, Color.white);
            cancelButton.setSize(cancelButton.width * Master.uiScale, cancelButton.height * Master.uiScale2);
            cancelButton.positionFromBottom(0.14f, CardManager.BUTTON_MIDDLE_OFFSET - CardManager.BUTTON_EXTRA_OFFSET_TO_LEFT);
            cancelButton.onTouchUpInside += delegate(UIButton a) {
                pressedCancelButton = true;
            };
            // The tutorial step that limits the choice to one unit also hides Cancel, so that step
            // can only end by selecting.
            if (Tutorial.state == Tutorial.State.STEP_15) {
                cancelButton.hidden = true;
                cancelButton.text.hidden = true;
            }

            UIHelp.UIFadeButton okButton = UIHelp.CreateUIFadeButton(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
            okButton.addText(Master.FONT2, "OK", 0.7f * Master.uiScale2, Color.white);
            okButton.setSize(okButton.width * Master.uiScale, okButton.height * Master.uiScale2);
            okButton.positionFromBottomLeft(0.14f, -CardManager.BUTTON_MIDDLE_OFFSET - CardManager.BUTTON_EXTRA_OFFSET_TO_LEFT);
            okButton.FadeInstantly(false);
            // OK is ignored until a unit is selected, so OK alone never finishes with nothing
            // chosen.
            okButton.onTouchUpInside += delegate(UIButton a) {
                if (lastPlayerSelectedUnit != null) {
                    pressedOkButton = true;
                }
            };

            // Select the unit
            while(!stopPlayerSelectingUnit && (requireOkConfirmation && !pressedOkButton || !requireOkConfirmation && lastPlayerSelectedUnit == null) && !pressedCancelButton) {
                // Message alpha pulses between 0.7 and 1.0, because PingPong over 0.3 adds up to
                // 0.3.
                message.color = Color.Lerp(Color.clear, Color.white, 0.7f + Mathf.PingPong(Time.time, 0.3f));

                yield return null;

                // Clicks over clickable UI are ignored, so pressing OK or Cancel does not also
                // pick a unit behind the button.
                if (Input.GetMouseButtonUp(0) && !UIHelp.IsHoveringOverClickableUIObject()) {
                    float bestSqrDistance = -1f;
                    bool firstCandidateInRange = true;

                    // The hit radius is 10% of screen width, compared in squared form. Example: a
                    // 1280-pixel-wide screen gives a 128-pixel radius, so the squared limit is
                    // 16384.
                    float minSqrDistanceForCandidate = Screen.width * 0.1f;
                    minSqrDistanceForCandidate *= minSqrDistanceForCandidate;

                    Unit previousPlayerSelectedUnit = lastPlayerSelectedUnit;
                    // Picks the candidate nearest the click within the radius. A click that hits
                    // none keeps the previous selection, because lastPlayerSelectedUnit is only
                    // overwritten on a hit.
                    foreach (var candidate in validCandidates) {
                        float candidatetSqrDistance =
                            (candidate.ScreenPosition() - (Vector2)Input.mousePosition).sqrMagnitude;
						
                        if (candidatetSqrDistance <= minSqrDistanceForCandidate) {
                            if (firstCandidateInRange || bestSqrDistance > candidatetSqrDistance) {
                                lastPlayerSelectedUnit = candidate;
                                bestSqrDistance = candidatetSqrDistance;
                                firstCandidateInRange = false;
                            }
                        }
                    }

                    // Update selected unit effect
                    if (requireOkConfirmation && previousPlayerSelectedUnit != lastPlayerSelectedUnit) {
                        if (previousPlayerSelectedUnit != null) {
                            previousPlayerSelectedUnit.ShowAsSelected(false);
                            previousPlayerSelectedUnit.ShowAsSelectable(true);
                        }
                        if (lastPlayerSelectedUnit != null) {
                            lastPlayerSelectedUnit.ShowAsSelectable(false);
                            lastPlayerSelectedUnit.ShowAsSelected(true);
                            // OK appears once there is a selection. A later miss keeps that
                            // selection, so OK stays visible.
                            okButton.Fade(true);
                        }
                    }
                }
            }

            cancelButton.destroy();
            message.destroy();
            okButton.destroy();

            // Stop and cancel both discard the selection, so callers see null.
            if (pressedCancelButton || stopPlayerSelectingUnit) {
                if (lastPlayerSelectedUnit != null) {
                    lastPlayerSelectedUnit.ShowAsSelected(false);
                    lastPlayerSelectedUnit = null;
                }
            }
        }

        // Hide of unit selection effect
        foreach (var unit in validCandidates) {
            unit.ShowAsSelected(false);
            unit.ShowAsSelectable(false);
        }
    }

    /// <summary>
    /// Returns a button handler that records the given type. Setting the type away from Initial
    /// ends the wait loop in PlayerSelectUnitType.
    /// </summary>
    Action<UIButton> GetDelegateToChangeSelectedUnitType(Unit.Type type)
    {
        return delegate(UIButton obj) {
            lastPlayerSelectedUnitType = type;
        };
    }

    IEnumerator PlayerSelectUnitType(Predicate<Unit.Type> typeFilter, string selectionMessage)
    {
        // Initial stands for nothing chosen yet. If Cancel is pressed, it stays Initial for the
        // caller to read.
        lastPlayerSelectedUnitType = Unit.Type.Initial;

        bool isDonePicking = false;

        var types = new Unit.Type[] { Unit.Type.Swordsman, Unit.Type.Archer, Unit.Type.Cavalry }.ToList();
        // typeFilter is called directly, so callers must pass a non-null predicate. Types it
        // rejects get no button.
        types.RemoveAll(t => !typeFilter(t));

        UIButton[] troopBtns = new UIButton[types.Count];
        UISprite nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
        nameBanner.setSize(nameBanner.width * Master.uiScale2 * 1.4f, nameBanner.height * Master.uiScale2);
        nameBanner.positionFromTop(0.082f, 0);

        UITextInstance smallHeader = Master.FONT1.addTextInstance(
            selectionMessage,
            0f,
            0f,
            0.6f * Master.uiScale2,
            4,
            Color.black,
            UITextAlignMode.Center,
            UITextVerticalAlignMode.Middle
        );

        smallHeader.parentUIObject = nameBanner;
        smallHeader.positionFromCenter(0.02f, 0f);

        var btnOffset = new Vector2(0.19f, 0.22f);
        var btnStartPos = new Vector2(0.32f, 0.275f);

        var position = new Vector2(btnStartPos.x, btnStartPos.y);
        // Automatic positioning
        position.y += btnOffset.y * (3 - types.Count) / 2;

        for (int i = 0; i < types.Count; ++i) {
            var type = types[i];
            // Swordsman uses the default sprite; only Cavalry and Archer change it.
            string path = "War.png";
            if (type == Unit.Type.Cavalry) {
                path = "Cav.png";

            } else if (type == Unit.Type.Archer) {
                path = "Arc.png";
            }

            UIButton btn = UIButton.create(Master.UI_ATLAS2, path, path, 0, 0, 5);
            btn.gameObjectOriginInCenter = true;
            btn.centerize();
            btn.setSize(btn.width * Master.uiScale2 * 1.5f, btn.height * Master.uiScale2 * 1.5f);
            btn.positionFromTopLeft(position.x, position.y);
            btn.onTouchUpInside += GetDelegateToChangeSelectedUnitType(type); 
            btn.centerize();
            troopBtns[i] = btn;
            position.y += btnOffset.y;
        }

        UIButton cancelButton = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        cancelButton.addText(Master.FONT2, "Cancel", 0.8f * Master.uiScale2, Color.white);
        cancelButton.setSize(cancelButton.width * Master.uiScale, cancelButton.height * Master.uiScale2);
        cancelButton.positionFromBottom(0.14f, CardManager.BUTTON_MIDDLE_OFFSET - CardManager.BUTTON_EXTRA_OFFSET_TO_LEFT);
        cancelButton.onTouchUpInside += delegate(UIButton a) {
            isDonePicking = true;
        };

        // Waits for either a type button or Cancel; both only set values that this loop polls.
        while (!isDonePicking && lastPlayerSelectedUnitType == Unit.Type.Initial) {
            yield return null;
        }

        // Every UI object created above is destroyed, whether or not a type was chosen.
        nameBanner.destroy();
        smallHeader.destroy();
        smallHeader = null;
        cancelButton.destroy();
        foreach (UIButton b in troopBtns) {
            b.destroy();
        }
    }

#endregion

    /// <summary>
    /// Sets the flag PlayerSelectTile polls. The running selection ends and lastPlayerSelectedTile
    /// is cleared, as on cancel.
    /// </summary>
    void StopPlayerSelectingTile()
    {
        stopPlayerSelectingTile = true;
    }
    /// <summary>
    /// Shows which combat tiles are valid and lets player select one of them.
    /// </summary>
    /// <param name="tileFilter">Additional tile validator.</param>
    /// <param name="selectionMessage">Text shown on screen when player can select a tile.</param>
    /// <returns>Coroutine.</returns>
    IEnumerator PlayerSelectTile(Predicate<Tile> tileFilter, string selectionMessage)
    {
        // Tint applied to the selected tile's indicator when confirmation is required;
        // defaultColor is used to restore a deselected one.
        Color selectedColor = new Color(0f, 0.619f, 0f, 0.5f);
        Color defaultColor = Color.clear;
        stopPlayerSelectingTile = false;
        lastPlayerSelectedTile = null;

        // Select tiles which are valid to be selected by the player
        List<Tile> validTiles = new List<Tile>();
        // Kept parallel to validTiles: the indicator at index i belongs to validTiles[i], and the
        // highlight code relies on that.
        List<GameObject> tileIndicators = new List<GameObject>();
        
        // highlightedTiles is shared state. It holds indicator positions only while this selection
        // runs and is cleared both at the start and at the end.
        highlightedTiles.Clear();
        Tile[,] array = combatTiles;
        int arrayLength = array.GetLength(0);
        int arrayHeight = array.GetLength(1);
        for (int x = 0; x < arrayLength; x++) {
            for (int y = 0; y < arrayHeight; y++) {
                Tile tile = array[x,y];
                if (tileFilter == null || tileFilter(tile)) {
                    validTiles.Add(tile);
                    
                    // One indicator per valid tile, placed 10 units closer on z and rotated 270
                    // degrees around x.
                    GameObject indicator = UnityEngine.Object.Instantiate(
                        Resources.Load("Prefabs/CombatState/TileIndicator"),
                        tile.transform.position + new Vector3(0f,0f,-10f),
                        Quaternion.Euler(new Vector3(270f,0f,0f))
                    ) as GameObject;
                    indicator.transform.localScale = new Vector3(10f, 10f, 10f);
                    // Read from each new indicator's material, so defaultColor ends up as the tint
                    // of the last indicator created.
                    defaultColor = indicator.renderer.material.GetColor("_TintColor");
                    
                    tileIndicators.Add(indicator);
                    
                    // visualize this
                    highlightedTiles.Add(indicator.transform.position);
                }
            }
        }

        // With no valid tiles no UI is shown, a warning is logged, and lastPlayerSelectedTile
        // stays null.
        if (validTiles.Count > 0) {

            bool requireOkConfirmation = Profile.selectingRequiresConfirmation;

            bool pressedOkButton = false;
            bool pressedCancelButton = false;
            UITextInstance message = Master.FONT1.addTextInstance(
                selectionMessage,
                0f,
                0f,
                1.2f * Master.uiScale2,
                5,
                Color.black,
                UITextAlignMode.Center,
                UITextVerticalAlignMode.Middle
            );
            message.positionFromTop(0.02f, 0f);

            UIButton cancelButton = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
            cancelButton.addText(Master.FONT2, "Cancel", 0.7f * Master.uiScale2, Color.white);
            cancelButton.setSize(cancelButton.width * Master.uiScale, cancelButton.height * Master.uiScale2);
            cancelButton.positionFromBottom(0.14f, CardManager.BUTTON_MIDDLE_OFFSET - CardManager.BUTTON_EXTRA_OFFSET_TO_LEFT);
            cancelButton.onTouchUpInside += delegate(UIButton a) {
                pressedCancelButton = true;
            };
            // Tutorial step 16 hides Cancel, so the player must pick a tile.
            if (Tutorial.state == Tutorial.State.STEP_16) {
                cancelButton.hidden = true;
                cancelButton.text.hidden = true;
            }

            UIHelp.UIFadeButton okButton = UIHelp.CreateUIFadeButton(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
            okButton.addText(Master.FONT2, "OK", 0.7f * Master.uiScale2, Color.white);
            okButton.setSize(okButton.width * Master.uiScale2, okButton.height * Master.uiScale2);
            okButton.positionFromTop(0.78f, -0.2f);
            okButton.FadeInstantly(false);
            okButton.onTouchUpInside += delegate(UIButton a) {
                if (lastPlayerSelectedTile != null) {
                    pressedOkButton = true;
                }
            };

            // Same exit rules and operator grouping as the unit selection loop: stop, cancel, OK
            // accepted with confirmation, or any hit without it.
            while(!stopPlayerSelectingTile && (requireOkConfirmation && !pressedOkButton || !requireOkConfirmation && lastPlayerSelectedTile == null) && !pressedCancelButton) {
                message.color = Color.Lerp(Color.clear, Color.white, 0.7f + Mathf.PingPong(Time.time, 0.3f));
                yield return null;

                if (Input.GetMouseButtonUp(0) && !UIHelp.IsHoveringOverClickableUIObject()) {
                    float bestSqrDistance = -1f;
                    bool firstCandidateInRange = true;
                    
                    // Same squared hit radius of 10% of screen width as unit selection. The
                    // nearest valid tile in range wins, and a miss keeps the previous pick.
                    float minSqrDistanceForCandidate = Screen.width * 0.1f;
                    minSqrDistanceForCandidate *= minSqrDistanceForCandidate;

                    Tile previousPlayerSelectedTile = lastPlayerSelectedTile;

                    foreach (var candidate in validTiles) {
                        float candidatetSqrDistance =
                            (candidate.ScreenPosition() - (Vector2)Input.mousePosition).sqrMagnitude;
                        if (candidatetSqrDistance <= minSqrDistanceForCandidate) {
                            if (firstCandidateInRange || bestSqrDistance > candidatetSqrDistance) {
                                lastPlayerSelectedTile = candidate;
                                bestSqrDistance = candidatetSqrDistance;
                                firstCandidateInRange = false;
                            }
                        }
                    }

                    // Update selected tile effect
                    if (requireOkConfirmation && previousPlayerSelectedTile != lastPlayerSelectedTile) {
                        if (previousPlayerSelectedTile != null) {
                            // IndexOf gives the tile's position in validTiles, which is also its
                            // indicator's position in tileIndicators.
                            int i = validTiles.IndexOf(previousPlayerSelectedTile);
                                GameObject indicator = tileIndicators[i];
                                indicator.renderer.material.SetColor("_TintColor", defaultColor);
                        }
                        if (lastPlayerSelectedTile != null) {
                            int i = validTiles.IndexOf(lastPlayerSelectedTile);
                                GameObject indicator = tileIndicators[i];
                                indicator.renderer.material.SetColor("_TintColor" , selectedColor);

                                okButton.Fade(true);
                        }
                    }
                }
            }

            // Cancelled or stopped selections report null. The selected tint needs no reset,
            // because every indicator is destroyed below.
            if (pressedCancelButton || stopPlayerSelectingTile) {
                lastPlayerSelectedTile = null;
            }
            message.destroy();
            cancelButton.destroy();
            okButton.destroy();
        }
        else {
            Debug.LogWarning("Player has no valid tiles to select one from");
        }

        // Indicators are destroyed on every path, including when none were created.
        foreach (var go in tileIndicators) {
            UnityEngine.Object.Destroy(go);
        }
        highlightedTiles.Clear();
    }

    #region Cards

    /// <summary>
    /// Card effect that swaps the tiles of two units. The player picks them when playerCard is
    /// true; otherwise they are picked at random from enemyUnits.
    /// </summary>
    IEnumerator SwapPlaces(bool playerCard)
    {
        Unit firstSelectedUnit = null;
        Unit secondSelectedUnit = null;

        // Phase 1 picks the first unit, 2 the second, 3 swaps and 4 finishes. A failed pick steps
        // back one phase: a failed second pick returns to picking the first, and a failed first
        // pick drops to 0, which ends the loop through the final else.
        int phase = 1;
        bool isDone = false;
        while (!isDone) {
            int previousPhase = phase;
            if (phase == 1) {
                // Select first unit
                if (playerCard) {
                    // The player coroutine is yielded on, so execution resumes only after that
                    // selection ends. A cancel leaves lastPlayerSelectedUnit null and moves back a
                    // phase.
                    yield return master.StartCoroutine(
                        PlayerSelectUnit(
                            playerUnits,
                            CanUnitBeMovedByCardEffect,
                            "Select the first unit to swap."
                        )
                    );
                    firstSelectedUnit = lastPlayerSelectedUnit;
                }
                else {
                    firstSelectedUnit = SelectRandomUnit(
                        enemyUnits,
                        CanUnitBeMovedByCardEffect
                    );
                }

                if (firstSelectedUnit != null) {
                    ++phase;
                }
                else {
                    --phase;
                }
            }
            else if (phase == 2) {
                // Select second unit
                Predicate<Unit> selectSecondUnitPredicate = (u) => {
                    return
                        CanUnitBeMovedByCardEffect(u) &&
                        u != firstSelectedUnit;
                };
                if (playerCard) {
                    // Keeps the first pick highlighted while the second is chosen, then removes
                    // the highlight.
                    firstSelectedUnit.ShowAsSelected(true);
                    yield return master.StartCoroutine(
                        PlayerSelectUnit(
                            playerUnits,
                            selectSecondUnitPredicate,
                            "Select the unit to swap with"
                        )
                    );
                    secondSelectedUnit = lastPlayerSelectedUnit;
                    firstSelectedUnit.ShowAsSelected(false);
                }
                else {
                    // Favours a partner whose swap changes more: 2 for a different type, plus the
                    // hit-point gap. Example: a 5 hit point archer paired with a 2 hit point
                    // swordsman weighs 2 + 3 = 5. A same-type unit with equal hit points weighs 0
                    // and is never chosen.
                    Func<Unit, float> weightFunction = (u) => {
                        // More weight for different types
                        // More weight for health difference
                        return
                            (firstSelectedUnit.type != u.type ? 2f : 0f) +
                            Mathf.Abs(firstSelectedUnit.hitPoints - u.hitPoints);
                    };
                    secondSelectedUnit = SelectRandomUnitWithWeight(
                        enemyUnits,
                        selectSecondUnitPredicate,
                        weightFunction
                    );
                }

                if (secondSelectedUnit != null) {
                    ++phase;
                }
                else {
                    --phase;
                }
            }
            else if (phase == 3) {
                // Move the two units
                master.StartCoroutine(
                    firstSelectedUnit.RotateToTarget(
                        secondSelectedUnit.currentTile.tileArrayCoordinates
                    )
                );
                master.StartCoroutine(
                    secondSelectedUnit.RotateToTarget(
                        firstSelectedUnit.currentTile.tileArrayCoordinates
                    )
                );
                // Both units turn toward each other at the same time, and movement starts only
                // after both rotations end.
                while (firstSelectedUnit.isRotating || secondSelectedUnit.isRotating) {
                    yield return null;
                }
                firstSelectedUnit.TryStartMoving(secondSelectedUnit.currentTile, true);
                secondSelectedUnit.TryStartMoving(firstSelectedUnit.currentTile, true);

                Unit[] unitsToMove = new Unit[] { firstSelectedUnit, secondSelectedUnit };
                // Each unit was sent toward the other's tile. MoveUnitsOneFrame advances both each
                // frame until it reports them finished.
                while(!MoveUnitsOneFrame(unitsToMove)) {
                    yield return null;
                }

                // After the move both units turn back to the front, and the phase advances only
                // once both rotations end.
                RotateBackToFrontDelayed(firstSelectedUnit);
                RotateBackToFrontDelayed(secondSelectedUnit);

                // Wait until rotation is finished
                while (firstSelectedUnit.isRotating || secondSelectedUnit.isRotating) {
                    yield return null;
                }
                ++phase;
            }
            else {
                // We have selected both units and they are in different positions
                isDone = true;
            }

            // For the AI, any step back ends the effect with an error logged. The player path may
            // instead step back from phase 2 to phase 1 and pick again.
            if (previousPhase >= phase && !playerCard && !isDone) {
                Debug.LogError("AI got stuck in phase " + previousPhase + " of card Swap Places");
                isDone = true;
            }
        }
        // True only when the loop ended from phase 4, after the units were swapped. Ending in any
        // earlier phase, including through the AI guard, reports failure.
        cardEffectSuccess = phase > 3;
    }

    #endregion
}
