/*
 * Runs the combat effects of played cards, spawns unit prefabs, frames the battle camera, shows
 * the retreat confirmation popup and draws the unit tooltip with its predicted attack area.
 * CardActions picks an effect coroutine by card type, runs it through master, then moves the
 * played card with CardManager based on cardEffectSuccess. UpdateCamera eases the camera toward
 * targetPos and targetOrthoSize, which CalculateCameraBounds sets from live units and highlighted
 * tiles. ShowUnitInformation asks WillUnitMove, and so WillUnitAttack, whether the unit steps
 * forward this turn, and draws the attack area from the tile it would end on. Those two predicates
 * call each other across neighbouring units.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CombatState : GameState
{
    /// <summary>
    /// Resolves one played card. Instant effects leave returnMe null, so only the card itself is
    /// settled. Coroutine effects run to completion first, and the card is then discarded, removed
    /// or restored depending on cardEffectSuccess as it stands after the effect.
    /// </summary>
    public IEnumerator CardActions(Card card, bool playerCard)
    {
        // Counts card effects in progress and is decremented only at the very end. Overlapping
        // calls stack, and the count reaches zero only when all of them have finished.
        cardEffectsBusy++;
        
        Card.Type cardType = card.CardType;
        IEnumerator returnMe = null;
        
        // True only for Improvisation. That card skips the enlarged-card fade and the post-effect
        // discard/restore, and instead pays its action cost and redraw award before its effect
        // runs.
        bool dontCareAboutPlayedCard = false;
        
        switch (cardType)
        {
            case Card.Type.Inspire:
                returnMe = PlayerHealCard(playerCard);
                break;

            // Bounty has no coroutine: a player play is counted, while an enemy play raises the
            // enemy bonus by the tuning constant. Either way it falls into the instant branch
            // below.
            case Card.Type.Bounty:
                if (playerCard)
                    playerBountyCardsPlayed++;
                else
                    enemyBountyBonus += TuningParameters.BOUNTY_BONUS;
                break;

            // Double_Action, Grit, Valor and Strife do nothing here. Only the card-settling code
            // after the switch acts on them.
            case Card.Type.Double_Action:
                break;

            case Card.Type.Improvisation:
				returnMe = Improvisation(card, playerCard);
				dontCareAboutPlayedCard = true;
                break;

            case Card.Type.Mounted_move:
                returnMe = MountedMove(playerCard);
                break;

            case Card.Type.Soldier_Back_Up:
                returnMe = SoldierBackUp(playerCard);
                break;

            // AllRetreat is called directly rather than returned as a coroutine, so returnMe stays
            // null and the card is settled as an instant effect.
            case Card.Type.All_Retreat:
                AllRetreat(playerCard);
                break;

            case Card.Type.Shift:
                returnMe = Shift(playerCard);
                break;

            case Card.Type.Archers_Retreat:
                returnMe = AllArchersRetreat(playerCard);
                break;

            // The flag is set whichever side played the card.
            case Card.Type.Tactics:
                playerTacticsEffectEnabled = true;
                break;

            case Card.Type.Protection:
                returnMe = GiveProtection(playerCard);
                break;

            case Card.Type.Paralyze:
                returnMe = Paralyze(playerCard);
                break;

            case Card.Type.Zap:
                returnMe = Zap(playerCard);
                break;

            case Card.Type.Trash:
                returnMe = Trash(playerCard);
                break;
                    
            case Card.Type.Resurrect:
                returnMe = Resurrect(playerCard);
                break;

            case Card.Type.Meteor:
                returnMe = Meteor(playerCard);
                break;

            case Card.Type.Grit:
                break;

            case Card.Type.Valor:
                break;

            case Card.Type.Strife:
                break;

            case Card.Type.Move_Any:
                returnMe = MoveAny(playerCard);
                break;

            // Only a player play sets the double-damage duration and refreshes its icons. An enemy
            // Savage_Blows has no effect beyond the instant branch.
            case Card.Type.Savage_Blows:
                if (playerCard)
                {
                    playerDoubleDamage = TuningParameters.SAVAGE_BLOWS_DURATION;
                    UpdateDoubleDamageIcons();
                }
                break;

            case Card.Type.Copy:
                // An enemy Copy leaves returnMe null and is treated as an instant card with no
                // effect.
                if (playerCard)
                    returnMe = Copy(playerCard);
                break;
                    
            case Card.Type.Swap_Places:
                returnMe = SwapPlaces(playerCard);
                break;
                    
            default:
                Debug.Log("no card!");
                break;
        }
        
        // Copy and Trash are removed from the deck instead of going to the discard pile.
        bool cardToBeRemoved = cardType == Card.Type.Copy || cardType == Card.Type.Trash;
        // Instant branch: only player cards are animated through CardManager, but
        // cardEffectSuccess is set true for both sides.
        if (returnMe == null)
        {
            if (playerCard)
            {
                if (cardToBeRemoved)
                    returnMe = CardManager.Instance().CardIsRemoved(card, false);
                else
                    returnMe = CardManager.Instance().CardToDiscard(card, false);
                // The CardManager coroutine may be null. When it is not, it is awaited so the card
                // animation ends before cardEffectsBusy is decremented.
                if (returnMe != null)                        
                    yield return master.StartCoroutine(returnMe);
            }
        
            cardEffectSuccess = true;
        }
        else
        {
            if (!dontCareAboutPlayedCard && playerCard)
                CardManager.Instance().FadeOutEnlargedCard();
            
            // Improvisation charges actions and grants redraws up front, on the side given by
            // playerCard, using the effective cost helpers.
            if (dontCareAboutPlayedCard)   
            {
                if (playerCard)
                {
                    remainingPlayerActions -= GetEffectiveCardActionsCost(cardType, true);
                    remainingPlayerDiscardActions += GetEffectiveCardRedrawsAwarded(cardType, true);
                }
                else
                {
                    remainingEnemyActions -= GetEffectiveCardActionsCost(cardType, false);
                    remainingEnemyDiscardActions += GetEffectiveCardRedrawsAwarded(cardType, false);
                }
            }
   
            
            // Waits for the whole card effect. The effect's outcome is read through
            // cardEffectSuccess afterwards.
            yield return master.StartCoroutine(returnMe);
            
            returnMe = null;
            // For a player's ordinary card: success sends it to discard, or removes it for
            // Copy/Trash. Failure puts it back in hand, or back to the enlarged view if it was a
            // free card.
            if (!dontCareAboutPlayedCard && playerCard)
            {
                if (cardEffectSuccess)
                {
                    if (cardToBeRemoved)
                        returnMe = CardManager.Instance().RemoveLastPlayedCard(card, false);
                    else
                        returnMe = CardManager.Instance().DiscardLastPlayedCard(card, false);
                }
                else
                {
                    if (!card.WasFreeCard)
                    {
                        returnMe = CardManager.Instance().RestorePlayedCardInHand(card);
                    }
                    else
                    {
                        returnMe = CardManager.Instance().RestorePlayedCardEnlarged(card);
                    }
                }
                // Started without waiting, so this card animation can still be playing after
                // cardEffectsBusy has been decremented.
                if (returnMe != null)
                    master.StartCoroutine(returnMe);
            }
        }
            
        cardEffectsBusy--;
    }
   
    
    /// <summary>
    /// Maps the unit type to a Resources prefab path, instantiates it and names the object after
    /// the enum value. The default case only logs.
    /// </summary>
    private GameObject CreateUnit(Unit.Type type)
    {
        GameObject returnMe = null;
        
        string prefabName = string.Empty;
        switch (type)
        {
            case Unit.Type.Swordsman:
                prefabName = "Prefabs/Swordsman";
                break;
            case Unit.Type.Archer:
                prefabName = "Prefabs/Archer";
                break;
            case Unit.Type.Cavalry:
                prefabName = "Prefabs/Cavalry";
                break;
            case Unit.Type.Monster_Swordsman:
                prefabName = "Prefabs/Monster_Swordsman";
                break;
            case Unit.Type.Monster_Archer:
                prefabName = "Prefabs/Monster_Archer";
                break;
            case Unit.Type.Monster_Cavalry:
                prefabName = "Prefabs/Monster_Cavalry";
                break;            
            case Unit.Type.Monster_SuperSwordsman:
                prefabName = "Prefabs/Monster_SuperSwordsman";
                break;
            default:
                Debug.Log("Missing Unit");
                break;
        }
        UnityEngine.Object prefab = Resources.Load(prefabName);
        returnMe = (GameObject) MonoBehaviour.Instantiate(prefab);
        // For example, Unit.Type.Monster_Archer gives the object name "Monster_Archer".
        // ShowUnitInformation's header fallback turns that into "Monster Archer" for units made
        // here.
        returnMe.name = type.ToString();
        
        return returnMe;
    }
    
    /// <summary>
    /// A negative animationSpeed snaps the camera straight to the target. Otherwise it eases toward
    /// it by Time.deltaTime * animationSpeed each frame.
    /// </summary>
    private void UpdateCamera(float animationSpeed)
    {
        // Bounds are recomputed when snapping, when no target exists yet (targetPos still zero),
        // or on every tenth frame, to keep per-frame cost down.
        if (animationSpeed < 0
        || targetPos == Vector3.zero
        || Time.frameCount % 10 == 0)
            CalculateCameraBounds();
            
        // For example, speed 5 at a deltaTime of 0.02 gives t = 0.1, so each frame covers 10% of
        // the remaining gap in size and position.
        Camera.main.orthographicSize = animationSpeed < 0 ? targetOrthoSize : Mathf.Lerp(Camera.main.orthographicSize, targetOrthoSize, Time.deltaTime * animationSpeed);
        Camera.main.transform.position = animationSpeed < 0 ? targetPos : Vector3.Lerp(Camera.main.transform.position, targetPos, Time.deltaTime * animationSpeed);
        
        //Keep the 1.79 simply to see the visible part
        GameObject.Find("Color Light").light.range = Camera.main.orthographicSize * 1.79f;
    }
    
    /// <summary>
    /// Finds the left, right, top and bottom extremes of living units and highlighted tiles, and
    /// turns them into targetPos and targetOrthoSize. Vector3.zero marks an extreme as not yet set,
    /// so a real extreme exactly at the origin is overwritten by the next candidate.
    /// </summary>
    private void CalculateCameraBounds()
    {
        mostLeftPos = Vector3.zero;
        mostRightPos = Vector3.zero;
        mostBottomPos = Vector3.zero;
        mostUpPos = Vector3.zero;
        
        foreach (Unit unit in playerUnits)
        {
            // Dead units (hitPoints at or below zero) do not widen the view.
            if (unit.hitPoints <= 0)
                continue;
            
            Vector3 unitPos = unit.transform.position;
            // Horizontal extents include attack reach in tiles of 100 units. With a 5-column
            // attackArea, 5 / 2 - 1 = 1, so the reach is 100 on each side of a player unit.
            int reach = (unit.attackArea.GetLength(1) / 2 - 1) * 100;
            
            if (mostLeftPos == Vector3.zero || unitPos.x - reach < mostLeftPos.x)
                mostLeftPos = new Vector3(unitPos.x - reach, unitPos.y, unitPos.z);
            if (mostRightPos == Vector3.zero || unitPos.x + reach > mostRightPos.x)
                mostRightPos = new Vector3(unitPos.x + reach, unitPos.y, unitPos.z);
            if (mostUpPos == Vector3.zero || unitPos.y > mostUpPos.y)
                mostUpPos = unitPos;
            if (mostBottomPos == Vector3.zero || unitPos.y < mostBottomPos.y)
                mostBottomPos = unitPos;
        }
        
        foreach (Unit unit in enemyUnits)
        {
            if (unit.hitPoints <= 0)
                continue;
            
            Vector3 unitPos = unit.transform.position;
            // Enemies get a reach one tile longer on the left, matching the mirrored column
            // reading in WillUnitAttack. For 5 columns the left reach is 200 and the right reach
            // is 100.
            int leftReach = unit.attackArea.GetLength(1) / 2 * 100;
            int rightReach = (unit.attackArea.GetLength(1) / 2 - 1) * 100;
            
            if (mostLeftPos == Vector3.zero || unitPos.x - leftReach < mostLeftPos.x)
                mostLeftPos = new Vector3(unitPos.x - leftReach, unitPos.y, unitPos.z);
            if (mostRightPos == Vector3.zero || unitPos.x + rightReach > mostRightPos.x)
                mostRightPos = new Vector3(unitPos.x + rightReach, unitPos.y, unitPos.z);
            if (mostUpPos == Vector3.zero || unitPos.y > mostUpPos.y)
                mostUpPos = unitPos;
            if (mostBottomPos == Vector3.zero || unitPos.y < mostBottomPos.y)
                mostBottomPos = unitPos;
        }
        
        // Highlighted tiles extend the bounds by their own positions, without any reach.
        foreach (Vector3 tilePos in highlightedTiles)
        {
            if (mostLeftPos == Vector3.zero || tilePos.x < mostLeftPos.x)
                mostLeftPos = tilePos;
            if (mostRightPos == Vector3.zero || tilePos.x > mostRightPos.x)
                mostRightPos = tilePos;
            if (mostUpPos == Vector3.zero || tilePos.y > mostUpPos.y)
                mostUpPos = tilePos;
            if (mostBottomPos == Vector3.zero || tilePos.y < mostBottomPos.y)
                mostBottomPos = tilePos;
        }
        
        // Horizontal extremes are kept between the x of column 1 and column 9 in row 1.
        mostLeftPos.x = Mathf.Clamp(mostLeftPos.x, combatTiles[1, 1].transform.position.x, combatTiles[9, 1].transform.position.x);
        mostRightPos.x = Mathf.Clamp(mostRightPos.x, combatTiles[1, 1].transform.position.x, combatTiles[9, 1].transform.position.x);
        // Raises the top bound by one row's height, measured as the y difference between rows 1
        // and 0.
        mostUpPos.y += combatTiles[1, 1].transform.position.y - combatTiles[1, 0].transform.position.y;
        
        // Zoomed in, the view centres on the bounds and sits 100 units lower. Otherwise it centres
        // on the whole grid; for 11 columns that puts x at (11 - 1) / 2 * 100 = 500.
        if (Profile.battleCameraZoomIn)
            targetPos = new Vector3((mostRightPos.x + mostLeftPos.x) / 2f, (mostBottomPos.y + mostUpPos.y) / 2f - 100f, Camera.main.transform.position.z);
        else
            targetPos = new Vector3((combatTiles.GetLength(0) - 1f) / 2f * 100f, (combatTiles.GetLength(1) - 1f) / 2f * 100f, Camera.main.transform.position.z);
        
        // Narrow screens (aspect below 0.68) count the vertical span at half instead of three
        // quarters.
        float heightFactor = 0.75f;
        if (Camera.main.aspect < 0.68f)
            heightFactor = 0.5f;
        
        // Converts the vertical span to a width-equivalent using height/width, takes the larger of
        // that and the horizontal span, and clamps the result to 600..800.
        float heightSize = (float) Screen.height / (float) Screen.width * (mostUpPos.y - mostBottomPos.y) * heightFactor;
        float size = Mathf.Max(Mathf.Abs(mostRightPos.x - mostLeftPos.x), heightSize);
        size = Mathf.Clamp(size, 600f, 800f);
        // Equals 1 at a 2:3 width:height ratio and shrinks as the screen widens. At 0.75 it is 1 -
        // (0.75 - 0.667) * 2 ≈ 0.833.
        float aspectFactor = 1f - ((float) Screen.width / (float) Screen.height - 2f / 3f) * 2f;
        
        // Without zoom the size is the x distance from column 1 to column 10, which bypasses the
        // 600..800 clamp.
        if (!Profile.battleCameraZoomIn)
            size = combatTiles[10, 1].transform.position.x - combatTiles[1, 1].transform.position.x;
        
        // A square screen overrides the formula, which would otherwise give about 0.333, with
        // 0.85.
        if (Camera.main.aspect == 1f)
            aspectFactor = 0.85f;
        
        targetOrthoSize = size * aspectFactor;
    }
    
    /// <summary>
    /// Builds the retreat confirmation from a panel, banner, title, message and Yes/No buttons, and
    /// sets windowVisible. All six objects are kept in fields because CloseSurrenderPopup destroys
    /// each one without checking, so it must run only after this method has filled them.
    /// </summary>
    private void ShowSurrenderPopup()
    {      
        windowVisible = true;
        
        popupPanel = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 9);
        popupPanel.setSize(popupPanel.width  * Master.uiScale2 * 1.3f, popupPanel.height * Master.uiScale2 * 0.5f);
        popupPanel.positionFromTop(0.30f);
        
        nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
        nameBanner.setSize(nameBanner.width  * Master.uiScale2 * 1.2f, nameBanner.height * Master.uiScale2);
        nameBanner.parentUIObject = popupPanel;
        nameBanner.positionFromTop(-0.26f, 0.000f);
        
        confLabelSub = Master.FONT1.addTextInstance("Warning", 0, 0, 0.6f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
        confLabelSub.parentUIObject = nameBanner;
        confLabelSub.positionFromCenter(0.02f, 0.000f);
        confLabel = Master.FONT1.addTextInstance("Do you really want to retreat?\nYou will lose no units\nbut gain 4 strife cards!", 0f, 0f, 0.8f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		confLabel.positionFromTop(0.35f);
        confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        confBtnOk.addText(Master.FONT2, "Yes", 0.8f * Master.uiScale2, Color.white);
        confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2); 
        confBtnOk.positionFromTop(0.50f, -0.15f);
        // Yes removes the popup first, then runs CleanUI, then opens the surrender window, in that
        // order.
        confBtnOk.onTouchUpInside += delegate(UIButton obj) {
            
            CloseSurrenderPopup();
            CleanUI();
            ShowSurrenderWindow(); 
        };
        confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        confBtnCancel.addText(Master.FONT2, "No", 0.8f * Master.uiScale2, Color.white);
        confBtnCancel.setSize(confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2); 
        confBtnCancel.positionFromTop(0.50f, 0.15f);
        // No only closes the popup, which also resets windowVisible.
        confBtnCancel.onTouchUpInside += delegate(UIButton obj) {
            
            CloseSurrenderPopup();
        };
    }
    
    /// <summary>
    /// Destroys the six popup objects created by ShowSurrenderPopup and clears windowVisible. The
    /// fields keep their references afterwards.
    /// </summary>
    private void CloseSurrenderPopup()
    {
        windowVisible = false;
        
        popupPanel.destroy();
        nameBanner.destroy();
        confLabelSub.destroy();
        confLabel.destroy();
        confBtnOk.destroy();
        confBtnCancel.destroy();

    }
    
    /// <summary>
    /// Rebuilds the unit tooltip for the given unit. It tears down any previous tooltip, predicts
    /// whether the unit steps forward, marks the tile it would end on and its attack tiles with
    /// tinted indicators, then builds the info panel with icon, attack diagram, hit points, damage
    /// and name.
    /// </summary>
    private void ShowUnitInformation(Unit unit)
    {
        if (Tutorial.state == Tutorial.State.STEP_19c)
            ChangeTutorialState(Tutorial.State.STEP_19d);
		
        // Remembers the inspected unit; CloseUnitInformation resets it to null.
        debugSelectedUnitForInfo = unit;
        
		// Close the old
        if (unitWindowBG != null)
        {
            // (unitWindowBG is a parent of unitInformation1/2 and unitInformationPic)
            unitWindowBG.destroy();
            unitWindowBG = null;
            if (smallHeader         != null)
            {
                smallHeader.destroy();
                smallHeader = null;
            }
            if (unitInformationPic         != null)
            {
                unitInformationPic.destroy();
                unitInformationPic = null;
            }
            if (unitInformation1         != null)
            {
                unitInformation1.destroy();
                unitInformation1 = null;
            }
            if (unitInformation2         != null)
            {
                unitInformation2.destroy();
                unitInformation2 = null;
            }
            if (unitAttackPattern != null)
            {
                unitAttackPattern.destroy();
                unitAttackPattern = null;
            }
        }

		// Old indicators are destroyed and both lists cleared, so a new selection replaces the
		// previous overlay instead of adding to it.
		foreach(GameObject gO in unitTooltipAttackIndicators)
		{
			UnityEngine.Object.Destroy(gO);
		}
		
		unitTooltipAttackIndicators.Clear();
		unitAttackAreaTiles.Clear();
        
        // Grid coordinates of the unit's tile. i is moved one column below if the unit is
        // predicted to step forward.
        int i = (int) unit.currentTile.tileArrayCoordinates.x;
        int j = (int) unit.currentTile.tileArrayCoordinates.y;
        
		// Show: unit will move now? -> indicators away from unit
        if (WillUnitMove(unit))
        {
            // The forward arrow is only drawn for columns 1 to 10. Outside that range i stays put
            // and the area is drawn from the current tile.
            if (unit.currentTile.tileArrayCoordinates.x > 0 
			&&  unit.currentTile.tileArrayCoordinates.x < 11)
            {
                // The arrow sits half a tile (50 units) toward the unit's facing and 10 units in
                // front of the board on z.
                GameObject indicator = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("Prefabs/CombatState/TileIndicator"), 
                                                                combatTiles[i, j].transform.position + new Vector3(
                                                                    unit.playerUnit ? 50 : -50, 
                                                                    0, 
                                                                    -10),
                                                                Quaternion.Euler(new Vector3(270, 0, 0)));
                
                // A negative x scale mirrors the arrow so enemy arrows point left.
                indicator.transform.localScale = new Vector3(unit.playerUnit ? 10 : -10, 10, 10);
                indicator.renderer.material = (Material) Resources.Load("Textures/Various/Materials/arrow1"); 
                unitTooltipAttackIndicators.Add(indicator);       
                // Players advance to the right (+1) and enemies to the left (-1), so the attack
                // area is shown from the tile the unit will stand on.
                i = unit.playerUnit ? i + 1 : i - 1;
            }
        }

        // The destination tile always comes first in the list. It is the unit's own tile when no
        // move is predicted.
        Tile movedToTile = combatTiles[i , j];
        unitAttackAreaTiles.Add(movedToTile);

        for (int y = 0; y < unit.attackArea.GetLength(0); y++)
        {
            for (int x = 0; x < unit.attackArea.GetLength(1); x++)
            {
                // Enemy units read attack pattern columns right to left. For a 5x3 pattern with a
                // player at i = 4, j = 2: x = 0 maps to column 2 and y = 0 to row 1, while for an
                // enemy x = 0 maps to column 6.
                int dir = unit.playerUnit ? x : unit.attackArea.GetLength(1) - x - 1;
                int currentTileNumber = i + dir - unit.attackArea.GetLength(1) / 2;
                int currentTileNumberY = j + y - unit.attackArea.GetLength(0) / 2;
                // Cells that fall off the board are skipped.
                if (currentTileNumber >= 0 && currentTileNumber < combatTiles.GetLength(0)
				&&  currentTileNumberY >= 0 && currentTileNumberY < combatTiles.GetLength(1))
                {
                    // Pattern values 1 and 2 both mark an attacked tile; any other value is
                    // ignored.
                    if (unit.attackArea[y, x] == 1)
                    {
                        unitAttackAreaTiles.Add(combatTiles[currentTileNumber , currentTileNumberY]);
                    }
					else if (unit.attackArea[y, x] == 2)
                    {
                        unitAttackAreaTiles.Add(combatTiles[currentTileNumber , currentTileNumberY]);
                    }
                }

            }
        }
        
        // Tint choice: the destination tile is light blue at 0.35 alpha. A tile holding an
        // opposing unit is red at 0.5, and one holding an ally is red at 0.15. An empty attacked
        // tile is red at 0.25.
        foreach (Tile t in unitAttackAreaTiles)
        {
            GameObject indicator = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("Prefabs/CombatState/TileIndicator"), t.transform.position + new Vector3(0,0,-10), Quaternion.Euler(new Vector3(270, 0, 0)));
            indicator.transform.localScale = new Vector3(10, 10, 10);
            Color tempColor = Color.black;
            
            if (t == movedToTile)
            {
                tempColor = new Color(0.1f, 0.75f, 1, 0.35f);
            }
            else if (t.unitOnThisTile != null)
            {
                Color enemyColor = new Color(1, 0.1f, 0.1f, 0.5f);
                Color enemyColorFaded = new Color(1, 0.1f, 0.1f, 0.15f);
                
                if (t.unitOnThisTile.playerUnit)
                {
                    tempColor = unit.playerUnit ? enemyColorFaded : enemyColor;
                }
                else
                {
                    tempColor = unit.playerUnit ? enemyColor : enemyColorFaded;
                }
            }
            else
            {
                tempColor = new Color(1, 0.1f, 0.1f, 0.25f);            
            }
            
            indicator.renderer.material.SetColor("_TintColor", tempColor);

            unitTooltipAttackIndicators.Add(indicator);       
        }
        
        unitWindowBG = Master.UI_ATLAS1.addSprite("CombatPanel.png", 0, 0, 10);
        unitWindowBG.setSize(unitWindowBG.width * Master.uiScale2, unitWindowBG.height * Master.uiScale2); 
        // During tutorial step 20 the panel sits lower (0.12 from the top instead of 0.07).
        float unitWindowBG_yPos = 0.07f;
        if (Tutorial.state == Tutorial.State.STEP_20)
            unitWindowBG_yPos = 0.12f;
        unitWindowBG.positionFromTop(unitWindowBG_yPos);
       
        string filename = string.Empty;
        string filename2 = string.Empty;
        float scale = 1.0f;
        // Picks the portrait and attack diagram by unit type. Monster portraits are drawn at 0.7
        // scale, and types not listed leave both filenames empty.
        if (unit.playerUnit)
        {
            if (unit.type == Unit.Type.Archer)
            {
                filename = "ArcIcon.png";
                filename2 = "Diagram_Arc.png";
            }
            else if (unit.type == Unit.Type.Cavalry)
            {
                filename = "CavIcon.png";
                filename2 = "Diagram_Cav.png";
            }
            else if (unit.type == Unit.Type.Swordsman)
            {
                filename = "WarIcon.png";
                filename2 = "Diagram_War.png";
            }      
        }
        else
        {
            if (unit.type == Unit.Type.Monster_Archer)
            {
                filename = "Monster_Archer1.png";
                filename2 = "Diagram_Arc.png";
                scale = 0.7f;
            }
            else if (unit.type == Unit.Type.Monster_Cavalry)
            {
                filename = "Monster_Cav1.png";
                filename2 = "Diagram_Cav.png";
                scale = 0.7f;
            }
            else if (unit.type == Unit.Type.Monster_Swordsman)
            {
                filename = "Monster_Warrior1.png";
                filename2 = "Diagram_War.png";
                scale = 0.7f;
            }     
            else if (unit.type == Unit.Type.Monster_SuperSwordsman)
            {
                filename = "Monster_Warrior1.png";
                filename2 = "Diagram_War.png";
                scale = 0.7f;
            } 
        }
        
        unitInformationPic = Master.UI_ATLAS1.addSprite(filename, 0, 0, 10);
        // The portrait width is always negated, while the attack diagram below negates its width
        // only for enemy units, matching their mirrored attack columns.
        unitInformationPic.setSize(-(unitInformationPic.width * Master.uiScale2) * scale, unitInformationPic.height * Master.uiScale2 * scale); 
        unitInformationPic.parentUIObject = unitWindowBG;
        unitInformationPic.positionFromTop(-0.6f, 0.275f);
        
        unitAttackPattern = Master.UI_ATLAS1.addSprite(filename2, 0, 0, 10);
        unitAttackPattern.setSize(unit.playerUnit ? unitAttackPattern.width * Master.uiScale2 : -(unitAttackPattern.width * Master.uiScale2), unitAttackPattern.height * Master.uiScale2); 
        unitAttackPattern.parentUIObject = unitWindowBG;
        unitAttackPattern.positionFromTop(-0.055f, 0.125f);
        
        string unitInformation1Text = string.Empty;
        // Hit points are shown by unitInformation2, anchored from the right.
        unitInformation1Text = unit.hitPoints.ToString();
        unitInformation2 = Master.FONT1.addTextInstance(unitInformation1Text, 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        unitInformation2.parentUIObject = unitWindowBG;
        unitInformation2.positionFromRight(-0.175f, 0.04f);       
            
        string unitInformationSImple = unit.damage.ToString();
        string unitInformationComplex = unit.damage.ToString() + "(" + unit.secondaryDamage.ToString() + ")";
        // Swordsman types show only their damage. Other types show the damage followed by the
        // secondary damage in brackets, e.g. damage 3 and secondary 1 give "3(1)". The x position
        // shifts slightly to fit the longer text.
        unitInformation1Text = swordsmanTypes.Contains(unit.type) ? unitInformationSImple : unitInformationComplex;
        
        unitInformation1 = Master.FONT1.addTextInstance(unitInformation1Text, 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        unitInformation1.parentUIObject = unitWindowBG;
        unitInformation1.positionFromCenter(0.225f, swordsmanTypes.Contains(unit.type) ? 0.4475f : 0.465f);
        
        string headerText;
        // Swordsman variants get fixed display names. Every other type uses its object name with
        // underscores turned into spaces.
        if (unit.type == Unit.Type.Swordsman)
            headerText = "Warrior";
        else if (unit.type == Unit.Type.Monster_Swordsman)
            headerText = "Monster Warrior";
        else if (unit.type == Unit.Type.Monster_SuperSwordsman)
            headerText = "Super Monster";
        else 
            headerText = unit.name.Replace("_", " ");

        
        smallHeader = Master.FONT1.addTextInstance(headerText, 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);

        smallHeader.parentUIObject = unitWindowBG;
        smallHeader.positionFromLeft(0.020f, 0.050f);
    }
    
    /// <summary>
    /// Clears the inspected unit, destroys all tile indicators and removes the panel. When no panel
    /// is open only the indicator lists are cleared.
    /// </summary>
    private void CloseUnitInformation()
    {
        debugSelectedUnitForInfo = null;
        
        foreach (GameObject gO in unitTooltipAttackIndicators)
        {
            UnityEngine.Object.Destroy(gO);
        }
        
        unitTooltipAttackIndicators.Clear();
        unitAttackAreaTiles.Clear();
        
        // The child elements are only destroyed while the panel reference is still set.
        if (unitWindowBG != null)
        {
            unitWindowBG.destroy();
            unitWindowBG = null;
            if (smallHeader         != null)
            {
                smallHeader.destroy();
                smallHeader = null;
            }
            if (unitInformationPic         != null)
            {
                unitInformationPic.destroy();
                unitInformationPic = null;
            }
            if (unitInformation1         != null)
            {
                unitInformation1.destroy();
                unitInformation1 = null;
            }
            if (unitInformation2         != null)
            {
                unitInformation2.destroy();
                unitInformation2 = null;
            }
            if (unitAttackPattern != null)
            {
                unitAttackPattern.destroy();
                unitAttackPattern = null;
            }
        }
    }
        
    /// <summary>
    /// Predicts whether the unit attacks from its current tile, scanning its attack pattern with
    /// the same column mirroring as ShowUnitInformation. A player unit triggers on any enemy in an
    /// attack cell. An enemy unit also considers where player units are about to step.
    /// </summary>
    private bool WillUnitAttack(Unit unit) 
    {
        bool attackTriggered = false;
        
        int i = (int) unit.currentTile.tileArrayCoordinates.x;
        int j = (int) unit.currentTile.tileArrayCoordinates.y;
        
        for (int y = 0; y < unit.attackArea.GetLength(0); y++)
        {
            for (int x = 0; x < unit.attackArea.GetLength(1); x++)
            {
                int dir = unit.playerUnit ? x : unit.attackArea.GetLength(1) - x - 1;
                int currentTileNumber = i + dir - unit.attackArea.GetLength(1) / 2;
                int currentTileNumberY = j + y - unit.attackArea.GetLength(0) / 2;
                if (currentTileNumber >= 0 && currentTileNumber < combatTiles.GetLength(0)
				&&  currentTileNumberY >= 0 && currentTileNumberY < combatTiles.GetLength(1))
                {
                    if (unit.attackArea[y, x] == 1 
                        || unit.attackArea[y, x] == 2)
                    {
                        if (combatTiles[currentTileNumber, currentTileNumberY].unitOnThisTile != null)
                        {
                            if (unit.playerUnit && !combatTiles[currentTileNumber, currentTileNumberY].unitOnThisTile.playerUnit)
                            {
                                attackTriggered = true;
                            }
                            // A player unit that will stay put is hit where it stands. One that
                            // will move steps one column right, so the enemy only triggers if
                            // pattern column x - 1, which maps to that next tile for an enemy, is
                            // also an attack cell.
                            if(!unit.playerUnit && combatTiles[currentTileNumber, currentTileNumberY].unitOnThisTile.playerUnit)
                            {
                                Unit otherUnit = combatTiles[currentTileNumber, currentTileNumberY].unitOnThisTile;
                                if (WillUnitMove(otherUnit))
                                {                                
                                    if (x - 1 >= 0)
                                    {
                                        if (unit.attackArea[y, x - 1] == 1 
                                        || unit.attackArea[y, x - 1] == 2)
                                        {
                                            attackTriggered = true;
                                        }                           
                                    }
                                }
                                else
                                    attackTriggered = true;
                            }
                        }
                        
                        // For enemies, a player unit one column left of an attack cell that is
                        // about to move would step into that cell, so it also triggers the attack.
                        if (!unit.playerUnit)
                        {
                            int attackRangeX = currentTileNumber - 1;
                            int attackRangeY = (int) unit.currentTile.tileArrayCoordinates.y + y - unit.attackArea.GetLength(0) / 2;
                            
                            if (attackRangeX >= 0 && attackRangeX < combatTiles.GetLength(0)
                            && attackRangeY >= 0 && attackRangeY < combatTiles.GetLength(1))
                            {
                                if (combatTiles[attackRangeX, attackRangeY].unitOnThisTile != null &&
                                    combatTiles[attackRangeX, attackRangeY].unitOnThisTile.playerUnit)
                                {
                                    Unit otherUnit = combatTiles[attackRangeX, attackRangeY].unitOnThisTile;
                                    if (WillUnitMove(otherUnit))
                                    {
                                        attackTriggered = true;
                                    }                                    
                                }
                            }
                        }
                    }
                }
            }
        }
        
        return attackTriggered;
    }
    
    /// <summary>
    /// A unit advances unless it cannot move, has reached its end zone, or will attack. After that
    /// the tile ahead decides: ahead means right for players and left for enemies.
    /// </summary>
    private bool WillUnitMove(Unit unit)
    {
        bool willUnitMove = true;
        
        if (!unit.CanMove(false) || unit.HasReachedEndZone(unit))
        {
            return false;
        }
        
        if (WillUnitAttack(unit))
        {
            return false;
        }
        
        // Off-board neighbours count as empty, so a unit at the board edge is not blocked by this
        // check.
        Unit unitNextToMe = (int)unit.currentTile.tileArrayCoordinates.x + 1 < combatTiles.GetLength(0) ? combatTiles[(int)unit.currentTile.tileArrayCoordinates.x + 1, (int)unit.currentTile.tileArrayCoordinates.y].unitOnThisTile : null;
        Unit unitNextToMeLeftSide = (int)unit.currentTile.tileArrayCoordinates.x - 1 >= 0 ? combatTiles[(int)unit.currentTile.tileArrayCoordinates.x - 1, (int)unit.currentTile.tileArrayCoordinates.y].unitOnThisTile : null;
        
        Unit tempRef = unit.playerUnit ? unitNextToMe : unitNextToMeLeftSide;
        
        // An opposing unit ahead blocks the move. An ally ahead lets the unit move only if that
        // ally moves too, which recurses down a line of allies.
        if (tempRef != null)
        {
            if (tempRef.playerUnit)
            {
                if (unit.playerUnit)
                    willUnitMove = WillUnitMove(tempRef);
                else
                    return false;
            }
            else
            {
                if (unit.playerUnit)
                    return false;
                else
                    willUnitMove = WillUnitMove(tempRef);            
            }
        }
    
        // Reached with an empty tile ahead (true) or with the result of the recursive check on an
        // ally ahead.
        return willUnitMove;
    }
}
