/*
 * Decides, from the selected map tile, the player's resources, settlers and units, and the
 * tutorial step, which action the level's two action buttons offer, and sets their visibility,
 * labels, sprites, scales and icon positions. ActionButtonsUI first hides every button and icon.
 * It then walks a priority chain of cases: attack, cancel attack, build mine, build town or tower,
 * settle, view city, explore, and the reasons a tile can't be settled or attacked. The first case
 * that matches sets actionBtnMode, and a local modeChosen flag stops the later cases. Afterwards,
 * open windows, end-turn processing and tutorial conditions can hide what was chosen. The two
 * NearestPlayerCityTo overloads pick the closest player city, one by array coordinates and one by
 * world position; the attack case uses the Tile overload to work out travel weeks.
 */
using UnityEngine;

public partial class LevelState : GameState
{
	/// <summary>
	/// Rebuilds the whole button state from scratch on each call, so it does not depend on what the
	/// previous call showed. The left button, when visible, always reads "Next Week"; only the
	/// right button (and a second right button for towers) changes meaning with actionBtnMode.
	/// </summary>
	private void ActionButtonsUI()
	{
		// Start with every button, label and icon hidden, so that only the widgets the chosen case
		// turns on end up visible.
		actionBtnL.hidden = true;
		actionBtnL.text.hidden = true;
		
		actionBtnR.hidden = true;
		actionBtnR.text.hidden = true;
		
		actionIconMaterial.hidden = true;
		actionIconSettler.hidden = true;
		
		actionIconMaterialTown.hidden = true;
		
		actionBtnR2.hidden = true;
		actionBtnR2.text.hidden = true;
 		actionIconMaterial2.hidden = true;
		actionIconGem.hidden = true;
		
		// The town/tower case enlarges both right buttons to 1.25 x 1.3 and the "can't build
		// structure" case to 1.15, so scales must go back to one here or the enlargement would
		// carry over to other modes.
		actionBtnR.scale = Vector3.one;
		actionBtnR2.scale = Vector3.one;
		
		// Set by whichever case claims the buttons; every later case checks it, so the first match
		// in source order wins.
		bool modeChosen = false;
		
		// Attack is only offered when it is enabled, the player has at least one unit and one
		// city, and the tile is explored. The playerCities.Count check also protects
		// NearestPlayerCityTo(Tile), which starts from playerCities[0].
		if (launchAttackEnabled && selectedTile != null &&
			Profile.playerUnits.Count > 0 && playerCities.Count > 0 && selectedTile.explored)
 		{
			// A valid target is a city not owned by the player, a monster nest, or any army on the
			// tile.
			if ((selectedTile.cityOnThisTile != null && selectedTile.cityOnThisTile.playerType != City.PlayerType.Player) ||
			    selectedTile.monsterNest != null || GetArmyOnTile(selectedTile) != null)
			{
				// Tiles that are already under attack skip this case and fall through to the
				// "Cancel attack" case below.
				if (!AttackManager.Instance().IsTileGettingAttacked(selectedTile))
				{
					actionBtnMode = ActionBtnMode.ORDER_ATTACK;
					
					actionBtnL.hidden = false;
					actionBtnL.text.hidden = false;
					actionBtnL.text.text = "Next Week";
					actionBtnL.text.textScale = 0.85f * Master.uiScale;
					
					float distance = 0;
					if (playerCities.Count > 0)
					{
						// selectedTile is a Tile, so this resolves to the world-position overload;
						// the result is turned back into a map tile so that TurnsBetween can
						// measure from it.
						City nearestCity = NearestPlayerCityTo(selectedTile);
						Tile tile = mapTiles[(int)nearestCity.cityArrayCoordinates.x, (int)nearestCity.cityArrayCoordinates.y];
						distance = (AttackManager.TurnsBetween(tile, selectedTile));
					}

					actionBtnR.hidden = false;
					actionBtnR.text.hidden = false;
					actionBtnR.disabled = false;
					// Only a distance of exactly 1 gets the singular "week"; any other value,
					// including 0, reads "wks".
					if (distance == 1)
                    {
						actionBtnR.text.text = "Launch Attack" + "\n" + "(arrives in " + distance + " week)";
                    }
                    else
                    {
						actionBtnR.text.text = "Launch Attack" + "\n" + "(arrives in " + distance + " wks)";
					}
					actionBtnR.text.color = Color.white;
					actionBtnR.setSpriteImage("ArmyPanelBtn2.png");
					actionBtnR.text.textScale = 0.6f * Master.uiScale;
					actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
												   RightButtonScreenPosition().y);
					modeChosen = true;
 				}
			}
 		}
		
		// Offered only outside the tutorial. It catches targets that the attack case skipped
		// because an attack on them is already under way.
		if (!modeChosen && selectedTile != null && Tutorial.state == Tutorial.State.NONE)
 		{
			// A nest is checked with IsCityGettingAttacked and an army with IsArmyGettingAttacked,
			// so both kinds of target map to the same "Cancel attack" label.
			if ((selectedTile.monsterNest && AttackManager.Instance().IsCityGettingAttacked(selectedTile.monsterNest)) ||
		        (GetArmyOnTile(selectedTile) != null && AttackManager.Instance().IsArmyGettingAttacked(selectedTile)))
			{
				actionBtnMode = ActionBtnMode.ORDER_ATTACK;
				
				actionBtnL.hidden = false;
				actionBtnL.text.hidden = false;
				actionBtnL.text.textScale = 0.85f * Master.uiScale;
				actionBtnL.text.text = "Next Week";
				
				actionBtnR.hidden = false;
				actionBtnR.text.hidden = false;
				actionBtnR.disabled = false;
				actionBtnR.text.textScale = 0.8f * Master.uiScale;
				actionBtnR.text.color = Color.white;
				actionBtnR.setSpriteImage("ArmyPanelBtn2.png");
				actionBtnR.text.text = "Cancel attack";
				
				actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
											   RightButtonScreenPosition().y);
				modeChosen = true;
			}
		}
		
        if (!modeChosen && selectedTile != null)
        {
            // BUILD MINE

		    if ((selectedTile.currentType == TuningParameters.Type.Mountains && Profile.material >= TuningParameters.MineStructureType.Cost) ||
			    (selectedTile.currentType == TuningParameters.Type.Gems && Profile.material >= TuningParameters.GemMineStructureType.Cost))
            {
                // A mine needs a tile the player already works and that has no structure yet.
                if (selectedTile.beingWorked && selectedTile.structure == null)
                {
                    // Mines become available from the tutorial's build-a-mine step, STEP_22, onward.
                    // The comparison relies on the declared order of Tutorial.State.
                    if (Tutorial.state == Tutorial.State.NONE || Tutorial.state >= Tutorial.State.STEP_22)
                    {
                        actionBtnMode = ActionBtnMode.BUILD_MINE;

                        actionBtnL.hidden = false;
                        actionBtnL.text.hidden = false;
                        actionBtnL.text.textScale = 0.85f * Master.uiScale;
                        actionBtnL.text.text = "Next Week";

                        actionBtnR.hidden = false;
                        actionBtnR.text.hidden = false;
                        actionBtnR.disabled = false;
                        actionBtnR.text.textScale = 0.6f * Master.uiScale;
                        actionBtnR.text.color = Color.white;
                        actionBtnR.setSpriteImage("ArmyPanelBtn2.png");
                        // The label is built from the tuning values. The runs of spaces leave gaps
                        // in the text, and the icons shown below are placed at fixed screen-centre
                        // offsets, so editing the label text can misalign them.
                        if (selectedTile.currentType == TuningParameters.Type.Mountains)
                        {
                            actionBtnR.text.text = "Build mine, " + TuningParameters.MineStructureType.Cost + "    \n" +
                                "+" + TuningParameters.MineStructureType.MaterialYield + "     / week";

                            actionIconMaterial.scale = new Vector3(0.8f, 0.8f, 0.8f);
                            actionIconMaterial.hidden = false;
                            actionIconMaterial.positionFromCenter(0.17f, -0.09f);
                        }
                        else
                        {
                            actionBtnR.text.text = "Build mine, " + TuningParameters.GemMineStructureType.Cost + "     \n" +
                                "+" + TuningParameters.GemMineStructureType.GemYield + "     / week";

                            actionIconGem.scale = new Vector3(0.7f, 0.7f, 0.7f);
                            actionIconGem.hidden = false;
                            actionIconGem.positionFromCenter(0.17f, -0.09f);
                        }

                        // The second icon is shown for both mine kinds; only the material/gem icon
                        // next to the cost differs.
                        actionIconMaterialTown.scale = Vector3.one;
                        actionIconMaterialTown.hidden = false;
                        actionIconMaterialTown.positionFromCenter(-0.15f, 0.395f);

                        actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
                                                       RightButtonScreenPosition().y);
                        modeChosen = true;
                    }
                }
            }

            // This case runs the same tile checks as the mine case but without the tutorial gate.
            // During the tutorial before STEP_22 with enough material, neither case matches and
            // the tile falls through to the town and settle checks.
            if (!modeChosen &&
                ((selectedTile.currentType == TuningParameters.Type.Mountains && Profile.material < TuningParameters.MineStructureType.Cost) ||
				(selectedTile.currentType == TuningParameters.Type.Gems && Profile.material < TuningParameters.GemMineStructureType.Cost)))
            {
                if (selectedTile.beingWorked && selectedTile.structure == null)
                {
                    // The mode stays END_TURN and the button stays enabled. Only the darker "dn"
                    // sprite and black text mark the mine as unaffordable.
                    actionBtnMode = ActionBtnMode.END_TURN;

                    actionBtnL.hidden = false;
                    actionBtnL.text.hidden = false;
                    actionBtnL.text.textScale = 0.85f * Master.uiScale;
                    actionBtnL.text.text = "Next Week";

                    actionBtnR.hidden = false;
                    actionBtnR.text.hidden = false;
                    actionBtnR.disabled = false;
                    actionBtnR.text.textScale = 0.6f * Master.uiScale;
                    actionBtnR.text.color = Color.black;
                    actionBtnR.setSpriteImage("ArmyPanelBtn2dn.png");
                    if (selectedTile.currentType == TuningParameters.Type.Mountains)
                    {
                        // For example, with a mine cost of 20 and 12 material on a worked
                        // mountain, the label reads "Can't build mine" over "(need 20      )",
                        // with the material icon placed in the gap.
                        actionBtnR.text.text = "Can't build mine" + "\n" +
                            "(need " + TuningParameters.MineStructureType.Cost + "      )";
                    }
                    else
                    {
                        actionBtnR.text.text = "Can't build mine" + "\n" +
                            "(need " + TuningParameters.GemMineStructureType.Cost + "      )";
                    }
                    actionIconMaterial.hidden = false;
                    actionIconMaterial.positionFromCenter(0.17f, 0.21f);

                    actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
                                                   RightButtonScreenPosition().y);
                    modeChosen = true;
                }
            }

            // BUILD TOWN OR TOWER
			
            if (!modeChosen && !selectedTile.cityTile && (selectedTile.currentType == TuningParameters.Type.Forest || selectedTile.currentType == TuningParameters.Type.Plains))
            {
                if (Profile.material >= TuningParameters.TownStructureType.Cost &&
                    selectedTile.beingWorked && selectedTile.structure == null &&
                    GetArmyOnTile(selectedTile) == null && Tutorial.state == Tutorial.State.NONE)
                {
                    actionBtnMode = ActionBtnMode.BUILD_TOWN_OR_TOWER;

                    actionBtnL.hidden = false;
                    actionBtnL.text.hidden = false;
                    actionBtnL.text.textScale = 0.85f * Master.uiScale;
                    actionBtnL.text.text = "Next Week";

                    // Both right buttons are enlarged here; the reset at the top of the method
                    // undoes this on the next call.
                    actionBtnR.scale = new Vector3(1.25f, 1.3f, 1);
                    actionBtnR.hidden = false;
                    actionBtnR.text.hidden = false;
                    actionBtnR.disabled = false;
                    actionBtnR.text.textScale = 0.6f * Master.uiScale;
                    actionBtnR.text.color = Color.white;
                    actionBtnR.setSpriteImage("ArmyPanelBtn2.png");
                    actionBtnR.text.text = "\n" + "Build town, " + TuningParameters.TownStructureType.Cost + "    \n" +
                        "+" + TuningParameters.TownStructureType.MaterialYield + "      / week" + "\n";

                    actionIconMaterial.scale = Vector3.one;
                    actionIconMaterial.hidden = false;
                    actionIconMaterial.positionFromCenter(-0.13f, 0.350f);

                    actionIconMaterialTown.scale = Vector3.one;
                    actionIconMaterialTown.hidden = false;
                    actionIconMaterialTown.positionFromCenter(0.09f, -0.08f);

                    actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
                                                   RightButtonScreenPosition().y);

                    // The tower uses the second right button, which is shown only in this case.
                    actionBtnR2.scale = new Vector3(1.25f, 1.3f, 1);
                    actionBtnR2.hidden = false;
                    actionBtnR2.text.hidden = false;
                    actionBtnR2.disabled = false;
                    actionBtnR2.text.textScale = 0.6f * Master.uiScale;
                    actionBtnR2.text.color = Color.white;
                    actionBtnR2.setSpriteImage("ArmyPanelBtn2.png");
                    actionBtnR2.text.text = "Build tower, " + TuningParameters.TowerStructureType.Cost +
                                            "     \n" + "Damage " + TuningParameters.TowerStructureType.AmountUnitsToDamage + " units \nin a nearby battle";
					

                    actionIconMaterial2.scale = Vector3.one;
                    actionIconMaterial2.hidden = false;
                    actionIconMaterial2.positionFromCenter(-0.24f, 0.350f);

                    // The tower button is moved from the main right button's position by its own
                    // height divided by the screen height. For example, a height of 108 on a
                    // 1080-pixel screen shifts x by 0.1.
                    actionBtnR2.positionFromTopLeft(RightButtonScreenPosition().x - actionBtnR2.height / Screen.height,
                                                    RightButtonScreenPosition().y);

                    modeChosen = true;
                }
            }

            // Catches worked, empty, non-city plains or forest that the town case did not take.
            // Only the material shortfall is handled here, so with enough material but an active
            // tutorial or an army on the tile, nothing matches and the chain continues to
            // settling.
            if (!modeChosen && selectedTile.structure == null && selectedTile.beingWorked && !selectedTile.cityTile)
            {
                if (selectedTile.currentType == TuningParameters.Type.Plains || selectedTile.currentType == TuningParameters.Type.Forest)
                {
                    if (Profile.material < TuningParameters.TownStructureType.Cost)
                    {
                        actionBtnMode = ActionBtnMode.END_TURN;

                        actionBtnL.hidden = false;
                        actionBtnL.text.hidden = false;
                        actionBtnL.text.textScale = 0.85f * Master.uiScale;
                        actionBtnL.text.text = "Next Week";

                        actionBtnR.scale = new Vector3(1.15f, 1.15f, 1);
                        actionBtnR.hidden = false;
                        actionBtnR.text.hidden = false;
                        actionBtnR.disabled = false;
                        actionBtnR.text.textScale = 0.6f * Master.uiScale;
                        actionBtnR.text.color = Color.black;
                        actionBtnR.setSpriteImage("ArmyPanelBtn2dn.png");
                        actionBtnR.text.text = "Can't build structure" + "\n" +
                            "(need " + TuningParameters.TownStructureType.Cost + "      )";

                        actionIconMaterial.scale = Vector3.one;
                        actionIconMaterial.hidden = false;
                        actionIconMaterial.positionFromCenter(0.17f, 0.18f);

                        actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
                                                       RightButtonScreenPosition().y);
                        modeChosen = true;
                    }
                }
            }
			
			// SETTLE NEW BASE

			if (modeChosen)
			{
			}
			else if (playerCities.Count < 3 &&
			    selectedTile.explored &&
                Profile.settlers > 0 &&
                Profile.material >= (GetSettleCityCost(selectedTile)+GetSettleCityCostExplore(selectedTile)) &&
                CheckToFoundCity(selectedTile, false, false))
            {
				// Worked, desolate or army-occupied tiles that pass the checks above get only the
				// left button; the right button keeps its hidden state from the reset.
				if (!selectedTile.beingWorked && !selectedTile.desolate && GetArmyOnTile(selectedTile) == null)
				{
				    // Only the explore part of the cost drives the label and the icon layout. When
				    // it is 0, the material icon is hidden and the settler icon moves from -0.12
				    // to 0.05.
				    int cost = GetSettleCityCostExplore(selectedTile);
				    actionBtnMode = ActionBtnMode.SETTLE;
					
	                actionBtnL.hidden = false;
	                actionBtnL.text.hidden = false;
	                actionBtnL.text.textScale = 0.85f * Master.uiScale;
	                actionBtnL.text.text = "Next Week";

	                actionBtnR.hidden = false;
	                actionBtnR.text.hidden = false;
	                actionBtnR.disabled = false;
	                actionIconSettler.hidden = false;
					actionIconSettler.positionFromCenter(0.21f, cost == 0 ? 0.05f:-0.12f);
					if (cost == 0)
					{
						actionIconMaterial.hidden = true;
					}
					else
					{
						actionIconMaterial.hidden = false;
					}
					actionIconMaterial.positionFromCenter(0.21f, cost == 0 ? 0.309f:0.250f);
					actionBtnR.text.textScale = 0.68f * Master.uiScale;
					actionBtnR.text.color = Color.white;
					actionBtnR.setSpriteImage("ArmyPanelBtn2.png");
					// For example, a cost of 0 gives "Found city" over "1      ", and a cost of 5
					// gives "Found city" over "1     , 5    ". The gaps are where the settler and
					// material icons sit.
					actionBtnR.text.text = cost == 0 ? "Found city" + "\n" + "1      ":"Found city" + "\n" + "1     , " + cost + "    ";
					actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
					                               RightButtonScreenPosition().y);
				}
				else
				{
					actionBtnMode = ActionBtnMode.END_TURN;

					actionBtnL.hidden = false;
					actionBtnL.text.hidden = false;
					actionBtnL.text.textScale = 0.85f * Master.uiScale;
					actionBtnL.text.text = "Next Week";
				}
			}
 			else if (selectedTile.cityTile && selectedTile.cityOnThisTile.gameObject.activeInHierarchy &&
			    !Tutorial.messageOpened && selectedTile.cityOnThisTile.playerType == City.PlayerType.Player && viewCityEnabled)
			{
				actionBtnMode = ActionBtnMode.VIEW_CITY;
 				
				actionBtnL.hidden = false;
				actionBtnL.text.hidden = false;
				actionBtnL.text.text = "Next Week";
				actionBtnL.text.textScale = 0.85f * Master.uiScale;
				
				actionBtnR.hidden = false;
				actionBtnR.text.hidden = false;
				actionBtnR.disabled = false;
				actionBtnR.text.text = "View City";
				actionBtnR.text.color = Color.white;
				actionBtnR.setSpriteImage("ArmyPanelBtn2.png");
				actionBtnR.text.textScale = 0.85f * Master.uiScale;
				
				actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
											   RightButtonScreenPosition().y);
			}
			else if (!selectedTile.explored && selectedTile.selectable && exploreEnabled)
			{
				int cost = GetExplorationCost(selectedTile);
				// For example, with 3 material and an exploration cost of 5, 3 - 5 = -2, so the
				// greyed "Cannot explore" label with "(need 5      )" is shown, but the button
				// stays enabled with mode END_TURN.
				if (Profile.material - cost < 0)
                {
                    actionBtnL.hidden = false;
                    actionBtnL.text.hidden = false;
                    actionBtnMode = ActionBtnMode.END_TURN;
                    actionBtnL.text.text = "Next Week";
					actionBtnL.text.textScale = 0.85f * Master.uiScale;
					
					actionBtnR.hidden = false;
					actionBtnR.text.hidden = false;
					actionBtnR.disabled = false;
					actionBtnR.text.text = "Cannot explore" + "\n" + "(need " + cost.ToString() + "      )";
					actionBtnR.text.color = Color.black;
					actionBtnR.setSpriteImage("ArmyPanelBtn2dn.png");
					actionBtnR.text.textScale = 0.7f * Master.uiScale;

					actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
					                               RightButtonScreenPosition().y);
					actionIconMaterial.hidden = false;
					actionIconMaterial.positionFromCenter(0.21f, 0.216f);
				}
				else if (exploreEnabled)
				{
					actionBtnL.hidden = false;
					actionBtnL.text.hidden = false;
					actionBtnL.text.textScale = 0.85f * Master.uiScale;
					actionBtnL.text.text = "Next Week";
					
					actionBtnMode = ActionBtnMode.EXPLORE;
					
					actionIconMaterial.hidden = false;
					actionIconMaterial.positionFromCenter(0.21f, 0.140f);
					
					actionBtnR.hidden = false;
					actionBtnR.text.hidden = false;
					actionBtnR.disabled = false;
					actionBtnR.text.text = "Explore" + "\n" + cost.ToString() + " ";
					actionBtnR.text.color = Color.white;
					actionBtnR.setSpriteImage("ArmyPanelBtn2.png");
					actionBtnR.text.textScale = 0.7f * Master.uiScale;
					
					actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
					                               RightButtonScreenPosition().y);
				}
				else
				{
					actionBtnL.hidden = false;
					actionBtnL.text.hidden = false;
					actionBtnL.text.textScale = 0.85f * Master.uiScale;
					actionBtnL.text.text = "Next Week";
					
					actionBtnMode = ActionBtnMode.END_TURN;
				}
				
			}
			else if (selectedTile != null && !selectedTile.beingWorked && !selectedTile.desolate &&
			         selectedTile.monsterNest == null && GetArmyOnTile(selectedTile) == null &&
			         selectedTile.cityOnThisTile == null && GetArmyOnTile(selectedTile) == null)
			{
				actionBtnMode = ActionBtnMode.END_TURN;
				
				actionBtnL.hidden = false;
				actionBtnL.text.hidden = false;
				actionBtnL.text.textScale = 0.85f * Master.uiScale;
				actionBtnL.text.text = "Next Week";
				
				actionBtnR.hidden = false;
				actionBtnR.text.hidden = false;
				actionBtnR.disabled = true;
				actionBtnR.text.textScale = 0.68f * Master.uiScale;
				actionBtnR.text.color = Color.black;
				actionBtnR.setSpriteImage("ArmyPanelBtn2dn.png");
				
				// With no settlers, the right button is hidden entirely even though its label is
				// still set.
				if (Profile.settlers <= 0)
				{
					actionBtnR.hidden = true;
					actionBtnR.text.hidden = true;
					actionBtnR.text.text = "Cannot settle" + "\n" + "(no settlers)";
				}
				else if (!CheckNewCityDistanceToPlayerCities(selectedTile, false))
				{
					actionBtnR.text.text = "Cannot settle" + "\n" + "(city nearby)";
				}
				else if (selectedTile.currentType == TuningParameters.Type.Water)
				{
					actionBtnR.text.text = "Cannot settle" + "\n" + "(water)";
				}
				else if (selectedTile.currentType == TuningParameters.Type.Mountains)
				{
					actionBtnR.text.text = "Cannot settle" + "\n" + "(mountains)";
				}
				else if (selectedTile.currentType == TuningParameters.Type.Gems)
				{
					actionBtnR.text.text = "Cannot settle" + "\n" + "(gems)";
				}
                else if (selectedTile.ruinOnThisTile != null)
                {
                    actionBtnR.text.text = "Cannot settle" + "\n" + "(ruins)";
                }
				else if (Profile.material < (GetSettleCityCost(selectedTile)+GetSettleCityCostExplore(selectedTile)))
                {
                    actionBtnR.text.text = "Cannot settle" + "\n" + "(need " + (GetSettleCityCost(selectedTile)+GetSettleCityCostExplore(selectedTile)) + "     )";
                    actionIconMaterial.hidden = false;
                    actionIconMaterial.positionFromCenter(0.21f, 0.235f);
				}
				else
				{
					// This fallback covers any other way the settle condition failed, such as the
					// player already having three or more cities, or CheckToFoundCity rejecting
					// the tile for a reason not listed above.
					actionBtnR.text.text = "Cannot settle" + "\n" + "(max cities)";
				}
				actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
				                               RightButtonScreenPosition().y);
			}
			else
			{
                // A nest or army that couldn't be attacked because the player has no units gets a
                // disabled "Cannot attack (no army)" button. Anything else left over gets only the
                // left button.
                if (selectedTile != null && (selectedTile.monsterNest || GetArmyOnTile(selectedTile) != null) && Profile.playerUnits.Count == 0)
				{
					actionBtnMode = ActionBtnMode.END_TURN;
					
					actionBtnL.hidden = false;
					actionBtnL.text.hidden = false;
					actionBtnL.text.textScale = 0.85f * Master.uiScale;
					actionBtnL.text.text = "Next Week";
					
					actionBtnR.hidden = false;
					actionBtnR.text.hidden = false;
					actionBtnR.disabled = true;
					actionBtnR.text.textScale = 0.68f * Master.uiScale;
					actionBtnR.text.color = Color.black;
					actionBtnR.setSpriteImage("ArmyPanelBtn2dn.png");
					
					actionBtnR.text.text = "Cannot attack" + "\n" + "(no army)";
					actionBtnR.positionFromTopLeft(RightButtonScreenPosition().x,
					                               RightButtonScreenPosition().y);
				}
				else
				{
					actionBtnMode = ActionBtnMode.END_TURN;
					
					actionBtnL.hidden = false;
					actionBtnL.text.hidden = false;
					actionBtnL.text.text = "Next Week";
					actionBtnL.text.textScale = 0.85f * Master.uiScale;
				}
			}
        }
		else if (!modeChosen)
		{
			actionBtnMode = ActionBtnMode.END_TURN;

			actionBtnL.hidden = false;
			actionBtnL.text.hidden = false;
			actionBtnL.text.textScale = 0.85f * Master.uiScale;
			actionBtnL.text.text = "Next Week";
		}
		
		// While a window is visible or end-turn processing is busy, everything this method
		// controls is hidden, including the main menu and emperor buttons, whatever mode was
		// chosen.
		if (windowVisible || endTurnBehaviourBusy)
		{
			if (!actionBtnL.hidden)
			{
				actionBtnL.hidden = true;
				actionBtnL.text.hidden = true;
			}
			
			if (!actionBtnR.hidden)
			{
				actionBtnR.hidden = true;
				actionBtnR.text.hidden = true;
			}
			
			actionIconMaterial.hidden = true;
			actionIconSettler.hidden = true;
			
			actionIconMaterialTown.hidden = true;
			
			if (!actionBtnR2.hidden)
			{
				actionBtnR2.hidden = true;
				actionBtnR2.text.hidden = true;
			}
			actionIconMaterial2.hidden = true;

			actionIconGem.hidden = true;
			mainMenuBtn.hidden = true;
			emperorIconBtn.hidden = true;
		}
		else
		{
			// Re-shows the labels only for buttons that are still visible; buttons hidden above
			// stay hidden together with their text.
			if (!actionBtnL.hidden)
			{
				actionBtnL.text.hidden = false;
			}
			
			if (!actionBtnR.hidden)
			{
				actionBtnR.text.hidden = false;
			}
			
			mainMenuBtn.hidden = false;
			
			// The emperor button is shown only outside the tutorial.
			if (Tutorial.state == Tutorial.State.NONE)
			{
				emperorIconBtn.hidden = false;
			}
		}
		
		// Hides the left button when "Next Week" is disabled, while a tutorial message is open,
		// and for 0.1 s after the tutorial continue button was clicked. For example, after a click
		// at t = 12.00, at t = 12.05 the difference of 0.05 keeps it hidden.
		if (!nextWeekEnabled || Tutorial.messageOpened || Time.time-Tutorial.continueBtnClickTime < 0.1f)
		{
			actionBtnL.hidden = true;
			actionBtnL.text.hidden = true;
		}
		
		// At tutorial STEP_2e the settle button is shown only on the tile two columns right of and
		// four rows above the first player city's array coordinates; for a city at (10, 10) that
		// is (12, 6). Reading playerCities[0] relies on a city existing at that step.
		bool hideRedOutButton = Tutorial.state == Tutorial.State.STEP_2e &&
			                  (actionBtnMode == ActionBtnMode.SETTLE) &&
							  ((Vector2)selectedTile.tileArrayCoordinates != new Vector2((int)playerCities[0].cityArrayCoordinates.x + 2, (int)playerCities[0].cityArrayCoordinates.y - 4));
		
		if (hideRedOutButton)
		{
			actionBtnR.hidden = true;
			actionBtnR.text.hidden = true;
			actionIconMaterial.hidden = true;
		}
	}

	/// <summary>
	/// Picks the player city whose array coordinates are closest to the given point, by squared
	/// distance. For example, a city at (3, 4) is 25 from (0, 0). Ties keep the earlier city in
	/// playerCities, and an empty list returns null.
	/// </summary>
	private City NearestPlayerCityTo(Vector2 coordinates)
    {
        City nearestCity = null;
        float nearestSqrDist = 0;
 
         foreach (City city in playerCities)
         {
			 Vector2 cityCoords = new Vector2(city.cityArrayCoordinates.x, city.cityArrayCoordinates.y);
             float sqrDist = (cityCoords - coordinates).sqrMagnitude;
			
             if (nearestCity == null || sqrDist < nearestSqrDist)
             {
                  nearestCity = city;
                  nearestSqrDist = sqrDist;
             }
         }
		
         return nearestCity;
     }

	/// <summary>
	/// Compares world transform positions rather than array coordinates. It starts from
	/// playerCities[0], so the list must not be empty; the strict comparison keeps the earliest
	/// city on ties.
	/// </summary>
	private City NearestPlayerCityTo(Tile target)
    {
         City nearestCity = playerCities[0];
		
		 foreach (City city in playerCities)
         {
             if (Vector3.SqrMagnitude(city.transform.position - target.transform.position) <
			     Vector3.SqrMagnitude(nearestCity.transform.position - target.transform.position))
             {
                  nearestCity = city;
             }
         }
		
         return nearestCity;
     }
}
