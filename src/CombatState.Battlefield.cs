/*
 * Restores, saves and tears down a battle, spawns both armies, decides whether cards can be
 * played, builds the end-zone health bars and moves units across the grid frame by frame. Loading
 * splits saved sections into fixed-width fields and passes each unit to AddUnitToBattlefield.
 * StartBattle uses the same method, so both fill combatTiles, playerUnits and enemyUnits in the
 * same way. Per-frame movement steps every unit toward its targetTile and switches to the matching
 * attack mode once all have arrived. End-zone hit points live in PlayerEndZoneHitPoints and
 * EnemyEndZoneHitPoints and are shown by dot bars, which CreateHPBars must build before
 * UpdateHPBarMaterials or UpdateHPBarPositions run.
 */
using System;
using System.Collections.Generic;
using Easing;
using LitJson;
using UnityEngine;

public partial class CombatState : GameState
{	
	// STRING CONVERT METHODS:
	
	/**
	 * Schema to use when saving combat-ready party:
	 * 
	 * 1 : Player units, 9 characters per unit
	 * 	abcddeefg
	 * 	 a = Unit type
	 * 	 b = On player side
	 * 	 c = HitPoints, from 0 to 9
	 * 	 dd = CombatCoordinateX
	 * 	 ee = CombatCoordinateY
	 * 	 f = StrengthValues: 1 = isInvulnerable, 2 = hasBeenHealed
	 * 	 g = paralyzedForTurns
	 *        
	 * 2 : Enemy units
	 *  ...
	 * 
	 * 3 : Player Casualties, 6 characters per casualty
	 * 	aabbcc
	 * 	 aa = Unit type
	 * 	 bb = CombatCoordinateX
	 * 	 cc = CombatCoordinateY
	 * 
	 * 4 : Enemy Casualties
	 *   ...
	 * 
	 * 5 : END ZONE HIT POINTS left
	 * 
	 * 6 : END ZONE HIT POINTS right
	 * 
	 * 7 : Collected strifes
	 * 
	 * 8 : Tactics effect enabled
	 * 
	 * 9 : Started battle with 1 unit
	 * 
	 * 10 : Units lost health
	 * 
	 * 11 : Bounty cards played
	 * 
	 * 12 : Double damage
	 */
	private void LoadBattleFromString(String[] data)
	{
		
		// Sections are read in a fixed order through one running index. A section missing from the
		// end leaves its fields at their current values, and a later section is never read without
		// all earlier ones.
		int i = 0;
		
		// Load player units
		if (data.Length > i)
		{
			playerUnits.Clear();
			
			// Nine characters per unit, matching the field layout that LoadUnitFromString reads.
			String[] unitStrings = SaveAndLoad.SplitInFixedLengths(data[i++], 9);
		
			foreach (String us in unitStrings)
			{
				// Each record carries its own side flag, so the unit is added to playerUnits or
				// enemyUnits by that flag, not by the section it came from.
				LoadUnitFromString(us);
			}
		}
		
		// Load enemy units
		if (data.Length > i)
		{
			enemyUnits.Clear();
			
			String[] unitStrings = SaveAndLoad.SplitInFixedLengths(data[i++], 9);

			foreach (String us in unitStrings)
			{
				LoadUnitFromString(us);
			}
		}
		
		// Load player casualties
		if (data.Length > i)
		{
			playerCasualties.Clear();
			
			// Casualty records are six characters wide: two each for type, x and y.
			String[] unitStrings = SaveAndLoad.SplitInFixedLengths(data[i++], 6);
			
			foreach (String us in unitStrings)
			{
				Casualty c = LoadCasualtyFromString(us);
				// Malformed records come back null and are skipped instead of stopping the load.
				if (c != null) playerCasualties.Add(c);
			}
		}
		
		// Load enemy casualties
		if (data.Length > i)
		{
			enemyCasualties.Clear();
			
			String[] unitStrings = SaveAndLoad.SplitInFixedLengths(data[i++], 6);
			
			foreach (String us in unitStrings)
			{
				Casualty c = LoadCasualtyFromString(us);
				if (c != null) enemyCasualties.Add(c);
			}
		}
		
		// int.TryParse writes 0 into the field when the text is not a number. A present but
		// garbled value therefore zeroes the field, while an absent one keeps its value.
		if (data.Length > i) int.TryParse(data[i++], out PlayerEndZoneHitPoints);
		if (data.Length > i) int.TryParse(data[i++], out EnemyEndZoneHitPoints);
		if (data.Length > i) int.TryParse(data[i++], out strifeCardsGained);
		if (data.Length > i) playerTacticsEffectEnabled = SaveAndLoad.ConvertStringToBoolean(data[i++]);
		if (data.Length > i) startedBattleWith1Unit = SaveAndLoad.ConvertStringToBoolean(data[i++]);
		if (data.Length > i) unitsLostHealth = SaveAndLoad.ConvertStringToBoolean(data[i++]);
		if (data.Length > i) int.TryParse(data[i++], out playerBountyCardsPlayed);
		if (data.Length > i) int.TryParse(data[i++], out playerDoubleDamage);
		
		 // Icons and hit point bars are refreshed after the whole load so they reflect the loaded
		 // values even if a section was absent.
		 UpdateDoubleDamageIcons();
		 UpdateHPBarMaterials();
	}
	
	/// <summary>
	/// Decodes one nine-character unit record and places the unit. It returns null when the record
	/// is too short, the type digit or either coordinate fails to parse, or the coordinate lies off
	/// the grid. The unit is placed on the battlefield first, and its status flags are applied
	/// afterwards.
	/// </summary>
	public Unit LoadUnitFromString(String s)
	{
		if (s.Length < 9) return null;
		
		String unitType        = s.Substring(0,1);
		String onPlayerSide    = s.Substring(1,1);
		String initialHitPoint = s.Substring(2,1);
		String combatCoordX    = s.Substring(3,2);
		String combatCoordY    = s.Substring(5,2);
		String strengthValues  = s.Substring(7,1);
		String paralyzedForTurns = s.Substring(8,1);
		
		int unitTypeInt;
		Unit.Type utype;
		// The type is a single digit, so only enum values 0 to 9 can be stored, and the cast does
		// not check that the number names a defined Unit.Type.
		if (Int32.TryParse(unitType, out unitTypeInt)) {
			utype = (Unit.Type) unitTypeInt;
		} else {		
			return null; // Error
		}
		
		int combX;
		int combY;
	
		// Parse values from string
		if (!Int32.TryParse(combatCoordX, out combX) || !Int32.TryParse(combatCoordY, out combY) || !IsValidCombatCoordinate(combX, combY))
		{
			return null; // Error
		}
		
		int hitPoints;
		// A failed parse leaves hitPoints at 0, and the next check turns that into 1, just as it
		// does for a stored 0.
		Int32.TryParse(initialHitPoint, out hitPoints);
		
		if (hitPoints <= 0)
		{
			hitPoints = 1; // In case of error or broken save data
		}
		
		// Add Unit
		Unit u = AddUnitToBattlefield(utype, hitPoints, combX, combY, SaveAndLoad.ConvertStringToBoolean(onPlayerSide));
		
		// Extract strength values
		int strengthValuesInt;
		// The digit is a bit mask read lowest bit first: bit 0 sets isInvulnerable and bit 1 sets
		// hasBeenHealed. For '3', the first pass sees 3 % 2 = 1 (invulnerable) and halves to 1,
		// and the second sees 1 % 2 = 1 (healed). '2' gives healed only, '0' clears both, and bits
		// above the second are ignored.
		if (Int32.TryParse(strengthValues, out strengthValuesInt))
		{
			for (int i = 0; i < 2; i++)
			{
				bool b = (strengthValuesInt % 2) == 1;
				strengthValuesInt /= 2;
				
				if (i == 0)
				{
					u.isInvulnerable = b;
				}
				else if (i == 1)
				{
					u.hasBeenHealed = b;
				}
			}
		}
		
		int paralyzedForTurnsInt;
		// Paralysis is one digit, so at most 9 turns can be stored, and an unparsable character
		// leaves the unit's value untouched.
		if (Int32.TryParse(paralyzedForTurns, out paralyzedForTurnsInt)) {
			u.paralyzedForTurns = paralyzedForTurnsInt;
		}
		
		return u;
	}
	
	/// <summary>
	/// Decodes a six-character casualty record into a Casualty bound to its tile. Unlike a unit
	/// record, the type takes two digits, and no unit object is created.
	/// </summary>
	public Casualty LoadCasualtyFromString(String s)
	{
		if (s.Length < 6) return null;
		
		String unitType  = s.Substring(0,2);
		String combatCoordX = s.Substring(2,2);
		String combatCoordY = s.Substring(4,2);
		
		int unitTypeInt;
		Unit.Type utype;
		if (Int32.TryParse(unitType, out unitTypeInt)) {
			utype = (Unit.Type) unitTypeInt;
		} else {
			return null; // Error
		}
		
		int combX;
		int combY;

		// Parse values from string
		if (!Int32.TryParse(combatCoordX, out combX) || !Int32.TryParse(combatCoordY, out combY) || !IsValidCombatCoordinate(combX, combY))
		{
			return null; // Error
		}
		
		Tile casualtyTile = combatTiles[combX, combY];
		// Create and return casualty
		return new Casualty(utype, casualtyTile);
		
	}

	/// <summary>
	/// Persists card state and the battle basics, then flushes the profile. Exit calls this both
	/// when leaving an unfinished battle and when quitting the game outside the tutorial.
	/// </summary>
	public override void Save()
    {
		CardManager.Instance().SaveCards();
        Profile.SaveCombatBasics(this);
        Profile.Flush();
    }

    /// <summary>
    /// Tears down the battle. When exitingGame is false, play returns to the outer game: the field
    /// is cleared, earned strife cards are handed out, and either the unfinished battle is saved or
    /// the finished result is recorded. When it is true, the method only saves, or clears save data
    /// in the tutorial, and leaves scene objects in place. Both paths then remove the combat border
    /// and unload unused assets.
    /// </summary>
    public override void Exit(bool exitingGame)
    {
        UNITS_TO_DAMAGE = 0;
        
        Tutorial.CloseMessage();
        Tutorial.CloseHintInstant();
        
        Tutorial.CheckForMessageCLosedAndReset();
        CardManager.Instance().PassiveCardsFlash = false;
		
		// Should save basics and combat
		
		bool combatDone = currentMode == Mode.battleDone;
		
		if (!exitingGame) {
		
		// Cards disabled for tutorial steps are re-enabled so they work outside combat.
		if (Tutorial.state != Tutorial.State.NONE)
        {
            foreach (Card card in CardManager.Instance().cards)
            {
                card.TutorialDisabled = false;
            }
        }

        // Strife cards earned during the battle are added only on the normal exit path, not when
        // quitting the game.
        for (int i = 0; i < strifeCardsGained; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Strife);
        }

        currentMode = CombatState.Mode.Initial;

        foreach (Tile tile in combatTiles) {
            GameObject.Destroy(tile.transform.gameObject);
        }

        foreach (Unit u in playerUnits) {
            u.Destroy();
        }
        playerUnits.Clear();
			
        GameObject.Destroy(GameObject.Find("baseRight"));
        GameObject.Destroy(GameObject.Find("baseLeft"));

        Profile.SavePlayerUnits();
		CardManager.Instance().SaveCards();
		
		// An unfinished battle is written through Save so it can be resumed. A finished one
		// instead stores a null combat and the battle result.
		if (!combatDone) {
			CardManager.Instance().EnableVisibleCards();
			Save();
			// Destroy all remaining units
			foreach (Unit u in playerUnits) {
				u.Destroy();
			}
			foreach (Unit u in enemyUnits) {
				u.Destroy();
			}
			
			
		} else {
			foreach (Attack a in AttackManager.Instance().attackList)
			{
				a.frame.color = Color.white;
				a.label.color = Color.white;
			}
			Profile.SaveCombat(null);
			Profile.SaveCombatResult();
		
		}
		Profile.Flush();
		
		Scene.DestroyGridOnWorld();

        Scene.gridVisible = false;
		
		GameObject.Destroy(leftEndZoneHP);
		GameObject.Destroy(rightEndZoneHP);
		foreach (GatheredResource g in gatheredResources)
		{
			g.Destroy();
		}
		gatheredResources.Clear();

        }
        else
        {
            // In the tutorial the save data is cleared instead of written.
            if (Tutorial.state != Tutorial.State.NONE)
            {
                Profile.ClearSaveData();
            }
            else
            {
                Save();
            }
        }
			
		
		foreach (GameObject go in Scene.combatBorder)
		{
			GameObject.Destroy(go);
		}
		
		Resources.UnloadUnusedAssets();


    }

	/// <summary>
	/// Cards are clickable when no card effect is still running, or while an effect waits for the
	/// player to pick cards; the second case overrides the busy count.
	/// </summary>
	public static bool CanClickCards()
	{
		return cardEffectsBusy <= 0 || playerSelectCardsAmount > 0;
	}


    /// <summary>
    /// Sets up a new battle by resetting per-battle counters and end-zone hit points, then spawning
    /// both armies. Each army is sorted heaviest type first and spread over columns counted inward
    /// from its own edge: x 1, 2 and so on for the player, 9, 8 and so on for the enemy. Tiles are
    /// picked by SelectRandomTile from that column and the range firstPlayerTile to lastPlayerTile.
    /// </summary>
    public void StartBattle(List<UnitOutOfCombat> playerUnitTypes, List<UnitOutOfCombat> enemyUnitTypes)
    {
        enemyBountyBonus = 0;
        playerCasualties.Clear();
        enemyCasualties.Clear();

        additionalPlayerActions = 0;
        remainingPlayerDiscardActions = 0;
        additionalPlayerForwardMovements = 0;
        additionalPlayerAttacks = 0;

        additionalEnemyActions = 0;
        remainingEnemyDiscardActions = 0;
        additionalEnemyForwardMovements = 0;
        additionalEnemyAttacks = 0;
        playerSelectCardsAmount = 0;

        playerWon = false;


        PlayerEndZoneHitPoints = 8;
        if (GUARD_TOWER_PLAYER) {
            PlayerEndZoneHitPoints += 4;
        }
        // Example: MONSTER_NEST_LEVEL 2 gives the enemy 5 + 4 = 9 hit points, and a guard tower
        // raises the player's 8 to 12.
        EnemyEndZoneHitPoints = 5 + 2 * MONSTER_NEST_LEVEL;

        // Spawn units

        int playerTileRows    = 7;
        // With 7 rows on a 9-tile side this gives 1 to 7, leaving one tile free at each end.
        int firstPlayerTile = (9 - playerTileRows) / 2;
        int lastPlayerTile = playerTileRows + firstPlayerTile - 1;

        Predicate<Tile> unoccupiedTilePredicate = (Tile tile) => tile.unitOnThisTile == null;

        for (int i = 0; i < 2; i++) // loop for both player and enemy units
        {
            bool isPlayerUnit = i == 0;

            // A copy is sorted so the caller's list keeps its order.
            List<UnitOutOfCombat> unitTypes = new List<UnitOutOfCombat>();
            foreach (UnitOutOfCombat u in isPlayerUnit ? playerUnitTypes : enemyUnitTypes)
            {
                unitTypes.Add(u);
            }

            // Place the unit types with the largest unit count first.
            unitTypes.Sort((s, t) => TuningParameters.GetUnitCount(t.UnitType).CompareTo(TuningParameters.GetUnitCount(s.UnitType)));

            // Calculate how many rows are needed
            int remainingUnitCount = TuningParameters.GetUnitCount(unitTypes);
            // Fewer than 10 units spread over two or more types always use two rows; otherwise
            // there is one row per five units, rounded up, so 12 units need 3. Each row index
            // later becomes a column offset.
            int rows = remainingUnitCount < 10 && unitTypes.Count > 1 ? 2 : Mathf.CeilToInt(remainingUnitCount / (float) 5);

            int[] unitsPerRow = new int[rows];
            int remainingUnits = remainingUnitCount;
            // Units are split as evenly as possible, with later rows taking the remainder: 7 units
            // over 2 rows gives 7 / 2 = 3, then 4 / 1 = 4, so [3, 4].
            for (int row = 0; row < rows; ++row)
            {
                int u = remainingUnits / (rows - row);
                unitsPerRow[row] = u;
                remainingUnits -= u;
            }
            remainingUnits = remainingUnitCount;

            int xDirection = isPlayerUnit ? 1 : 9;
            int yDirection = isPlayerUnit ? 1 : -1;
            int xIndex = 0;
            foreach (UnitOutOfCombat u in unitTypes)
            {
                Unit.Type type = u.UnitType;

                int unitWeight = TuningParameters.GetUnitCount(type);
                int maxWeight = unitWeight;

                // Counts how many units of the given weight still fit across all rows, using
                // integer division per row.
                Func<int, int> getWeightedRows = (weight) =>
                {
                    int weightedRows = 0;
                    for (int ii = 0; ii < unitsPerRow.Length; ++ii)
                    {
                        weightedRows += unitsPerRow[ii] / weight;
                    }
                    return weightedRows;
                };

                int weightedRows = getWeightedRows(maxWeight);
                while (weightedRows <= 0) weightedRows = getWeightedRows(--maxWeight); // Prevent weighted rows from being zero.

                // Picks a row with probability proportional to its fit count. With [3, 4] and
                // weight 2 the counts are 1 and 2, so rnd 0 lands in row 0 and rnd 1 or 2 in row
                // 1.
                int rnd = UnityEngine.Random.Range(0, weightedRows);

                int x = -1;
                for (int ii = 0; ii < unitsPerRow.Length; ++ii)
                {
                    rnd -= unitsPerRow[ii] / maxWeight;
                    if (rnd < 0)
                    {
                        // Player columns run 1, 2 and so on from the left; enemy columns run 9, 8
                        // and so on from the right.
                        x = xDirection + yDirection * ii; 
                        unitsPerRow[ii] -= maxWeight;
                        remainingUnits -= unitWeight;
                        break;
                    }
                }

                Tile tile = null;

                // Outside the tutorial every unit goes to a random free tile in its chosen column.
                if (Tutorial.state == Tutorial.State.NONE)
                {
                    tile = SelectRandomTile(unoccupiedTilePredicate, x, x, firstPlayerTile, lastPlayerTile);
                }
                else
                {
                    // The tutorial uses fixed tiles. xIndex is shared across types, so each type
                    // check passes only while the combined count of earlier fixed placements is
                    // below that type's limit. Other player units fall back to a random free tile
                    // in column 1.
                    if (isPlayerUnit)
                    {
                        if (type == Unit.Type.Archer && xIndex < 4)
                        {
                            tile = combatTiles[2, 0];
                            xIndex++;
                        }
                        else if (type == Unit.Type.Cavalry && xIndex < 2)
                        {
                            tile = combatTiles[2, 3];
                            xIndex++;
                        }
                        else if (type == Unit.Type.Swordsman && xIndex < 3)
                        {
                            tile = combatTiles[1, 6];
                            xIndex++;
                        }
                        else
                        {
                            tile = SelectRandomTile(unoccupiedTilePredicate, xDirection, xDirection, firstPlayerTile, lastPlayerTile);
                        }
                    }
                    else
                    {
                        // Tutorial enemies get tiles only as Monster_Archer or Monster_Cavalry, in
                        // column 8. Any other enemy type gets no tile and is reported by the
                        // warning below.
                        if (type == Unit.Type.Monster_Archer)
                        {
                            tile = combatTiles[xDirection-1, 5];
                        }
                        else if (type == Unit.Type.Monster_Cavalry)
                        {
                            tile = combatTiles[xDirection - 1, 2];
                        }
                    }
                }
        
                if (tile != null)
                {
                    // Coordinates come from the chosen tile, and hit points come from the
                    // out-of-combat unit.
                    AddUnitToBattlefield(type, u.HitPoints, (int)tile.tileArrayCoordinates.x, (int)tile.tileArrayCoordinates.y, isPlayerUnit);
                }
                else
                {
                    Debug.LogWarning("Could not place unit " + type + " on battlefield");
                }
            }
        }

        // Reset remaining invisible cards

        CardManager.Instance().PutAllCardsInDeck();
    }


    /// <summary>
    /// Reports whether the given side can play the card type now. The action check subtracts the
    /// effective cost from remaining actions and fails only on a negative result, so a cost equal
    /// to the remaining actions still passes; ignoreActionCost skips this check. Each type then
    /// needs a suitable target: own units for support cards, opposing units for Paralyze, Zap and
    /// Meteor.
    /// </summary>
    public bool CanPlayCardType(Card.Type cardType, bool player, bool ignoreActionCost = false)
    {

        if (!ignoreActionCost)
        {
            int actions = player ? remainingPlayerActions : remainingEnemyActions;
            if (actions - GetEffectiveCardActionsCost(cardType, player) < 0)
            {
                return false;
            }
        }

        List<Unit> ownUnits = player ? playerUnits : enemyUnits;
        List<Unit> opponentUnits = player ? enemyUnits : playerUnits;


        switch (cardType)
        {
			case Card.Type.Inspire:            
                return ExistsUnit(ownUnits,      CanUnitBeHealed);
            case Card.Type.Bounty:
                // Bounty depends only on playerBountyCardsPlayed, whichever side asks, and is
                // allowed while that count is zero or less.
                return (playerBountyCardsPlayed <= 0);
            case Card.Type.Double_Action:
                return true;
            case Card.Type.Improvisation:
                // Improvisation needs at least one card in the deck or the discard pile.
                return CardManager.Instance().CardsInDeck() > 0 || CardManager.Instance().CardsInDiscard() > 0;
            case Card.Type.Mounted_move:
                return ExistsUnit(ownUnits,      CanUnitBeMountedMove);
			case Card.Type.Soldier_Back_Up:
                return ExistsUnit(ownUnits,      CanUnitBeSoldierBackUp);
            case Card.Type.All_Retreat:
                return true;
            case Card.Type.Shift:
                return ExistsUnit(ownUnits,      CanUnitBeShift);
            case Card.Type.Archers_Retreat:
                return ExistsUnit(ownUnits,      CanUnitBeArcherRetreat);
			case Card.Type.Tactics:
				return true;
			case Card.Type.Protection:
				return ExistsUnit(ownUnits, CanUnitBeProtected);
			case Card.Type.Paralyze:
				return ExistsUnit(opponentUnits, CanUnitBeParalyzed);
			case Card.Type.Zap:
				return ExistsUnit(opponentUnits, CanUnitBeZapped);
			case Card.Type.Trash:
				return true;
            case Card.Type.Resurrect:
                return player ? playerCasualties.Count > 0 : enemyCasualties.Count > 0;
            case Card.Type.Meteor:
                return ExistsUnit(opponentUnits, CanUnitBeMeteored);
            // Grit, Valor and Strife never pass this check, and any type not listed falls through
            // to false.
            case Card.Type.Grit:
                return false;
			case Card.Type.Valor:
                return false;
			case Card.Type.Strife:
				return false;
            case Card.Type.Move_Any:
                return ExistsUnit(ownUnits,      CanUnitBeMovedByCardEffect);
            case Card.Type.Savage_Blows:
                return ExistsUnit(ownUnits,      CanUnitDoSavageBlows);
            case Card.Type.Copy:
                // Copy needs more than one card outside the Unique category among the future cards
                // in hand.
                return CardManager.Instance().FutureCardsInHand(card => card.CardCategory != Card.Category.Unique) > 1;
            case Card.Type.Swap_Places:
                return CanUnitsBeSwapped(ownUnits);
        }

        return false;
    }

    public Tile GetCombatTile(int x, int y)
    {
        return combatTiles[x, y];
    }

    /// <summary>
    /// Toggles the persisted camera zoom setting and fades the button toward alpha 1 when zoom is
    /// turned on and 0.5 when it is off, the same values InitUI uses at startup. The toggle is
    /// ignored while a window is open.
    /// </summary>
    private void ZoomCamera(UIButton btn)
    {
        if (windowVisible) return;
        
        if (Profile.battleCameraZoomIn)
        {
            Profile.battleCameraZoomIn = false;
            btn.alphaTo(0.3f, 0.5f, Easing.Linear.easeIn);
        }
        else
        {
            Profile.battleCameraZoomIn = true;
            btn.alphaTo(0.3f, 1f, Easing.Linear.easeIn);
        }
        Profile.SaveBattleSettings();
    }

    /// <summary>
    /// Builds the battle HUD: pause button, deck and discard sprites with count labels,
    /// remaining-action and remaining-discard labels, the end-turn button, the end-zone HP bars and
    /// the zoom button. Each sprite's native size is multiplied by Master.uiScale2.
    /// </summary>
    private void InitUI()
    {
        pauseBtn = UIButton.create(Master.UI_ATLAS1, "panelBG.png", "panelBG.png", 0, 0, 10);
        pauseBtn.setSize(pauseBtn.width * Master.uiScale2, pauseBtn.height * Master.uiScale2);
        pauseBtn.positionFromTopRight(0.075f, 0f);
        pauseBtn.onTouchUpInside += ShowPauseWindow;

        if (Tutorial.state != Tutorial.State.NONE)
        {
            // The pause button is hidden during the tutorial.
            pauseBtn.hidden = true;
        }

        sideLeftDeck = Master.UI_ATLAS2.addSprite("Deck.png", 0, 0, 8);
        sideLeftDeck.setSize(sideLeftDeck.width * Master.uiScale2, sideLeftDeck.height * Master.uiScale2);
        sideLeftDeck.positionFromBottomLeft(0, 0);

        sideRightDiscard = Master.UI_ATLAS2.addSprite("Discards.png", 0, 0, 8);
        sideRightDiscard.setSize(sideRightDiscard.width * Master.uiScale2, sideRightDiscard.height * Master.uiScale2);
        sideRightDiscard.positionFromBottomRight(0, 0);

        // Stores a point half the discard sprite's height below the sprite's position.
        strifeResourceTargetPosition = new Vector3(sideRightDiscard.position.x, sideRightDiscard.position.y - 0.5f * sideRightDiscard.height, sideRightDiscard.position.z);

        deckLbn = Master.FONT1.addTextInstance("Deck", 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
        deckLbn.eulerAngles = new Vector3(0, 0, -90);
        deckLbn.parentUIObject = sideLeftDeck;
        deckLbn.positionFromLeft(0.085f, 0.7f);

        discardLbl = Master.FONT1.addTextInstance("Discard", 0, 0, 0.55f * Master.uiScale2, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
        discardLbl.eulerAngles = new Vector3(0, 0, 90);
        discardLbl.parentUIObject = sideRightDiscard;
        discardLbl.positionFromBottomRight(-0.1f, -0.35f);

        deckNumber = Master.FONT1.addTextInstance(CardManager.Instance().CardsInDeck().ToString(), 0, 0, 0.67f * Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
        deckNumber.parentUIObject = sideLeftDeck;
        deckNumber.positionFromLeft(-0.17f, 0.25f);

        discardNumber = Master.FONT1.addTextInstance(CardManager.Instance().CardsInDiscard().ToString(), 0, 0, 0.67f * Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
        discardNumber.parentUIObject = sideRightDiscard;
        discardNumber.positionFromRight(0.06f, 0.29f);

        remainingActionsLbl = Master.FONT1.addTextInstance("-", 0, 0, 0.6f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        remainingActionsLbl.parentUIObject = sideRightDiscard;
        remainingActionsLbl.positionFromCenter(-0.375f, -0.2f);

        remainingDiscardsLbl = Master.FONT1.addTextInstance("-", 0, 0, 0.6f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        remainingDiscardsLbl.parentUIObject = sideRightDiscard;
        remainingDiscardsLbl.positionFromCenter(-0.145f, -0.2f);


        endTurnBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 3);
        endTurnBtn.setSize(endTurnBtn.width * Master.uiScale2, endTurnBtn.height * Master.uiScale2);
        endTurnBtn.positionFromBottom(0.14f, 0f);
        endTurnBtn.onTouchUpInside += (UIButton a) =>
        {
            // The turn ends only when no window, enlarged card or tutorial message is open.
            if (!windowVisible && (!CardManager.Instance().CardEnlarged) && (!Tutorial.messageOpened)) {
                	CloseUnitInformation();
				ChangeModeIfPossible(Mode.Move_Player_Units);
			}

            // These tutorial hints close on any press, even when the turn did not end.
            if (Tutorial.state == Tutorial.State.STEP_12 || Tutorial.state == Tutorial.State.STEP_17a || Tutorial.state == Tutorial.State.STEP_20)
            {
                Tutorial.CloseHint();
            }
        };
        // The button and its label start hidden.
        endTurnBtn.hidden = true;

        endTurnBtnLbl = Master.FONT2.addTextInstance("Next turn", 0, 0, 0.7f * Master.uiScale2, 2, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        endTurnBtnLbl.parentUIObject = endTurnBtn;
        endTurnBtnLbl.positionFromCenter(0, 0);
        endTurnBtnLbl.hidden = true;
        
        CreateHPBars();
        
        zoomBtn = UIButton.create(Master.UI_ATLAS1, "ZoomBtn.png", "ZoomBtn.png", 0, 0, 3);
		zoomBtn.setSize(zoomBtn.width * Master.uiScale2, zoomBtn.height * Master.uiScale2);
		zoomBtn.positionFromTopRight(0, 0);
        Color color = zoomBtn.color;
		// The starting alpha mirrors the saved zoom setting: full when zoomed in, half otherwise.
		if (Profile.battleCameraZoomIn)
		{
			color.a = 1;
		}
		else
		{
			color.a = 0.5f;
		}
        zoomBtn.color = color;
		zoomBtn.onTouchUpInside += ZoomCamera;
    }

    /// <summary>
    /// Builds the two end-zone dot bars from one prefab whose children are the dots. It clones the
    /// first dot until there are as many dots as the larger of the two maxima. When the count
    /// reaches a side's maximum, that side takes a copy of the bar as it stands, or keeps the
    /// growing original if its maximum is the larger one. Example: with left 8 and right 7, the
    /// right bar is a 7-dot copy and the left keeps the original.
    /// </summary>
    private void CreateHPBars()
    {
        endZoneHP = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/endZoneHP"), Vector3.zero, Quaternion.identity);
        foreach (Transform child in endZoneHP.transform)
        {
            endZoneHPdots.Add(child.gameObject);
        }

        int leftHP = 8 + (GUARD_TOWER_PLAYER ? 2 : 0);
        int rightHP = 5 + 2 * MONSTER_NEST_LEVEL;
        int dotIndex = 0;

        while (endZoneHPdots.Count < Mathf.Max(leftHP, rightHP))
        {
            // The first pass adds no dot and only checks the count against both maxima.
            if (dotIndex != 0)
            {
                GameObject added = (GameObject)UnityEngine.Object.Instantiate(endZoneHPdots[0].gameObject, Vector3.zero, Quaternion.Euler(270, 0, 0));
                endZoneHPdots.Add(added);
                // Each clone is named by its 1-based position, which UpdateHPBarMaterials parses
                // back as the dot's index. int.Parse throws on any child whose name is not a
                // number.
                added.name = endZoneHPdots.Count.ToString();
                added.transform.parent = endZoneHP.transform;
                float yModifier = -3.9725f; // distance between dots
                // Where dotIndex is a multiple of five the gap doubles from 3.9725 to 7.945,
                // grouping the dots in fives; subtracting the negative step places each dot at a
                // higher local y.
                if (dotIndex % 5 == 0)
                {
                    yModifier += yModifier;
                }
                added.transform.localScale = new Vector3(4, 4, 4);
                added.transform.localPosition = new Vector3(0, endZoneHPdots[dotIndex - 1].transform.localPosition.y - yModifier, 0);
            }

            if (endZoneHPdots.Count == leftHP)
            {
                if (leftHP > rightHP)
                {
                    leftEndZoneHP = endZoneHP;
                }
                else
                {
                    leftEndZoneHP = (GameObject)UnityEngine.Object.Instantiate(endZoneHP, Vector3.zero, Quaternion.identity);
                }
            }
            if (endZoneHPdots.Count == rightHP)
            {
                if (rightHP > leftHP)
                {
                    rightEndZoneHP = endZoneHP;
                }
                else
                {
                    rightEndZoneHP = (GameObject)UnityEngine.Object.Instantiate(endZoneHP, Vector3.zero, Quaternion.identity);
                }
            }
            dotIndex++;
        }
        // Negating the x scale mirrors the right bar so it faces the left one.
        rightEndZoneHP.transform.localScale = new Vector3(-rightEndZoneHP.transform.localScale.x, rightEndZoneHP.transform.localScale.y, rightEndZoneHP.transform.localScale.z);
    }

    /// <summary>
    /// Pins the bars near the left and right screen edges, 60% up the viewport and 120 units in
    /// front of the camera, so calling this again keeps them in place after the camera moves.
    /// </summary>
    private void UpdateHPBarPositions()
    {
        leftEndZoneHP.transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0.0025f, 0.6f, 120f));
        rightEndZoneHP.transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0.9975f, 0.6f, 120f));
    }

    /// <summary>
    /// Colours each dot by comparing its index with current hit points and the side's maximum.
    /// Within the maximum, dots up to the hit points are green and the rest black; beyond it, dots
    /// are active only while hit points reach them. Example: with a guard tower the left maximum is
    /// 10, so 6 hit points give dots 1-6 green and 7-10 black.
    /// </summary>
    private void UpdateHPBarMaterials()
    {
        foreach (Transform child in leftEndZoneHP.transform)
        {
            int index = int.Parse(child.transform.name);
            if (index > PlayerEndZoneHitPoints)
            {
                if (index > 8 + (GUARD_TOWER_PLAYER ? 2 : 0))
                {
                    child.gameObject.SetActive(false);
                }
                else
                {
                    child.gameObject.renderer.material = Unit.blackDotMaterial;
                }
            }
            else
            {
                if (index > 8 + (GUARD_TOWER_PLAYER ? 2 : 0))
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.renderer.material = Unit.greenDotMaterial;
                }
            }
        }
        foreach (Transform child in rightEndZoneHP.transform)
        {
            int index = int.Parse(child.transform.name);
            if (index > EnemyEndZoneHitPoints)
            {
                if (index > 5 + 2 * MONSTER_NEST_LEVEL)
                {
                    child.gameObject.SetActive(false);
                }
                else
                {
                    child.gameObject.renderer.material = Unit.blackDotMaterial;
                }
            }
            else
            {
                if (index > 5 + 2 * MONSTER_NEST_LEVEL)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.renderer.material = Unit.greenDotMaterial;
                }
            }
        }
    }
    
    
    /// <summary>
    /// Advances each gathered resource, collects those that are ready and subtracts collected
    /// strifes from strifeCardsNotYetVisible. Finished entries are removed after the loop, because
    /// removing them inside the foreach would throw.
    /// </summary>
    private void UpdateGatheredResources()
    {
        foreach (GatheredResource g in gatheredResources)
        {
            g.Update();
            if (g.IsReadyToCollect())
            {
                switch (g.resourceType)
                {
                    case GatheredResource.ResourceType.STRIFES:
                        strifeCardsNotYetVisible -= g.Collect();
                        break;
                }
            }
        }
        gatheredResources.RemoveAll(g => g.IsDone());
    }

    /// <summary>
    /// Steps every unit of the side that is moving; once all have reached their targets, the mode
    /// advances to that side's attack.
    /// </summary>
    private void MoveUnitsForwardOneFrame()
    {
        if (currentMode == Mode.Move_Player_Units)
        {
            bool allCompleted = true;
            for (int i = 0; i < playerUnits.Count; i++)
            {
                // The call stays on the left of && so each unit still moves this frame after an
                // earlier unit has reported that it is still moving.
                allCompleted = MoveUnitOneFrame(playerUnits[i]) && allCompleted;
            }
            if (allCompleted)
            {
                ChangeMode(Mode.Player_Attack);
            }
        }

        else if (currentMode == Mode.Move_Enemy_Units)
        {
            bool allCompleted = true;
            for (int i = 0; i < enemyUnits.Count; i++)
            {
                allCompleted = MoveUnitOneFrame(enemyUnits[i]) && allCompleted;
            }
            if (allCompleted)
            {
                ChangeMode(Mode.Enemy_Attack);
            }
        }
    }
    
    /// <summary>
    /// Moves one unit a step toward its targetTile and returns true when no target is left. z is
    /// set to -400 + 20 × tile row, so units on higher rows sit at larger z. On arrival the unit
    /// snaps to the tile, the tiles' occupant references move over, and it returns to idle.
    /// </summary>
    private bool MoveUnitOneFrame(Unit unit)
    {
        if (unit.targetTile != null)
        {
            Vector3 movement = (new Vector3(unit.targetTile.transform.position.x, unit.targetTile.transform.position.y, -400f + unit.targetTile.tileArrayCoordinates.y * 20) - unit.gameObject.transform.position).normalized;


            bool atTarget;

            // A normalized vector has length 1, or 0 when the unit sits exactly on the target
            // point, so this branch only catches that zero case.
            if (movement.sqrMagnitude < 0.1f)
            {
                atTarget = true;
            }
            else
            {
                movement *= 300f * Time.deltaTime;
                // Arrival is judged on x and y only: the unit counts as arrived once the remaining
                // distance is no longer than this frame's step, which prevents overshooting. The
                // step is 300 × deltaTime long, 6 units at 0.02 s, part of which may lie along z.
                atTarget = (new Vector2(unit.gameObject.transform.position.x, unit.gameObject.transform.position.y) - new Vector2(unit.targetTile.transform.position.x, unit.targetTile.transform.position.y)).sqrMagnitude <= new Vector2(movement.x, movement.y).sqrMagnitude;
            }

            if (!atTarget)
            {
				unit.isMoving = true;
                unit.gameObject.transform.position += movement;
            }
            else
            {
                unit.gameObject.transform.position = new Vector3(unit.targetTile.transform.position.x, unit.targetTile.transform.position.y, -400f + unit.targetTile.tileArrayCoordinates.y * 20);
                // The old tile is cleared only if it still points at this unit, so a unit that has
                // already moved onto it is not unlinked.
                if (unit.currentTile.unitOnThisTile == unit) {
                    unit.currentTile.unitOnThisTile = null;
                }
                unit.targetTile.unitOnThisTile = unit;
                unit.currentTile = unit.targetTile;
                unit.targetTile = null;
                unit.isMoving = false;
                unit.HasMovedThisTurn = true;

                unit.PlayAnimation(Unit.AnimationType.Idle);
            }
        }
        return unit.targetTile == null;
    }

    /// <summary>
    /// Same per-unit loop as in MoveUnitsForwardOneFrame for any list, without the mode change; the
    /// array overload below behaves the same way.
    /// </summary>
    private bool MoveUnitsOneFrame(List<Unit> units)
    {
        bool allCompleted = true;
        foreach (Unit unit in units)
        {
            allCompleted = MoveUnitOneFrame(unit) && allCompleted;
        }
        return allCompleted;
    }

    private bool MoveUnitsOneFrame(Unit[] units)
    {
        bool allCompleted = true;
        foreach (Unit unit in units)
        {
            allCompleted = MoveUnitOneFrame(unit) && allCompleted;
        }
        return allCompleted;
    }

    /// <summary>
    /// Creates a unit object of the given type and positions it at grid (xPos, yPos), using 100 ×
    /// initialPixelRatio world units per tile. It links unit and tile both ways and adds the unit
    /// to its side's list. It returns null and changes nothing when CreateUnit returns null.
    /// </summary>
    private Unit AddUnitToBattlefield(Unit.Type type, int hitPoints, int xPos, int yPos, bool player)
    {
        GameObject unitGO = CreateUnit(type);

        if (unitGO != null)
        {
            Unit unit = unitGO.GetComponent<Unit>();

            Vector3 v3;

            if (player)
                v3 = new Vector3(xPos * 100 * initialPixelRatio, yPos * 100 * initialPixelRatio, -400 + yPos * 20);
            else
            {
                v3 = new Vector3(xPos * 100 * initialPixelRatio, yPos * 100 * initialPixelRatio, -400 + yPos * 20);
				// Enemy units are rotated 90 degrees about x, and their x axis is inverted below.
				unitGO.transform.localRotation = Quaternion.Euler (new Vector3 (90, 0, 0));
            }
            unitGO.transform.position = v3;
            combatTiles[xPos, yPos].unitOnThisTile = unit;
            // Monster_SuperSwordsman is drawn 28% larger than other units.
            float unitScale = unit.type == Unit.Type.Monster_SuperSwordsman ? 1.28f : 1;
            unitGO.transform.localScale = new Vector3((initialPixelRatio * unitScale * 100), (initialPixelRatio * unitScale * 100), (initialPixelRatio * unitScale * 100));
            unit.currentTile = combatTiles[xPos, yPos];
            unit.playerUnit = player;
			unit.SetUnitParameters();
			// Assigned after SetUnitParameters, so the passed hit points are the ones that remain.
			unit.hitPoints = hitPoints;

            if (player)
                playerUnits.Add(unit);
            else
            {
                enemyUnits.Add(unit);
                unit.InvertXAxis();
            }

            return unit;
        }
		return null;
    }
}
