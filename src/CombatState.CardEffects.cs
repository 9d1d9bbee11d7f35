/*
 * Card effects for combat, each run as a Unity coroutine through master except AllRetreat, which
 * runs immediately. For a player card, the effect waits on a selection coroutine
 * (PlayerSelectUnit, PlayerSelectTile, PlayerSelectCardsFromHand and others) and then reads the
 * shared lastPlayerSelected* field it fills; for an AI card, it picks at random with
 * SelectRandomUnit or SelectRandomTile. The multi-step effects share one loop shape: a phase
 * counter moves up after each choice and down after a cancel, and the loop ends once the phase
 * leaves the range 1 to 3. Every effect reports its result through the shared cardEffectSuccess
 * field, which holds its final value only after the coroutine has finished.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public partial class CombatState : GameState 
{
	/// <summary>
	/// Moves one of the card owner's units one tile along a row or column and pushes whatever
	/// stands in the way. The player chooses among units that pass CanUnitBeMovedByCardEffect,
	/// while the AI draws from all of enemyUnits with no filter.
	/// </summary>
	private IEnumerator MoveAny(bool playerCard) 
	{
		Unit selectedUnit = null;
		Tile selectedTile = null;
		// Phase 1 selects the unit, 2 selects the tile and 3 moves. Any other value ends the loop
		// on the next pass: 0 after a cancel in phase 1, 4 after the move.
		int phase = 1;
		bool isDone = false;
		int unitTileX = 0;
		int unitTileY = 0;
		while (!isDone) {
			// Kept so the check at the bottom of the loop can tell whether this pass moved
			// forward.
			int previousPhase = phase;
			if (phase == 1) {
				if (playerCard) {
					yield return master.StartCoroutine(PlayerSelectUnit(
							playerUnits,
							CanUnitBeMovedByCardEffect,
							"Select any unit to move"));
					selectedUnit = lastPlayerSelectedUnit;
				} else {
					selectedUnit = SelectRandomUnit(enemyUnits, null);
				}

				if (selectedUnit != null) {
					phase++;
				} else {
					// Backing out of phase 1 gives phase 0, which the final else treats as a
					// cancel. Backing out of phase 2 returns to unit selection.
					phase--;
				}
			} else if (phase == 2) {
				Tile unitTile = selectedUnit.currentTile;
				unitTileX = (int) unitTile.tileArrayCoordinates.x;
				unitTileY = (int) unitTile.tileArrayCoordinates.y;
				// Accepts only tiles at Manhattan distance 1 that CanPushUnits allows from the
				// unit's tile. With the unit at (3,2), tile (4,2) gives 1+0=1 and passes, while
				// (4,3) gives 2 and fails.
				Predicate<Tile> tileFilter = t => (Mathf.Abs(t.tileArrayCoordinates.x - unitTile.tileArrayCoordinates.x)
						+ Mathf.Abs(t.tileArrayCoordinates.y - unitTile.tileArrayCoordinates.y) == 1
						&& CanPushUnits((int) unitTileX, (int) unitTileY,
							(int) t.tileArrayCoordinates.x - unitTileX, (int) t.tileArrayCoordinates.y - unitTileY,
							true, true, true));
				
				if (playerCard) {
					selectedUnit.ShowAsSelected(true);
					yield return master.StartCoroutine(PlayerSelectTile(tileFilter,
							"Select an adjacent\n tile to move to"));
					selectedTile = lastPlayerSelectedTile;
					selectedUnit.ShowAsSelected(false);
				} else {
					selectedTile = SelectRandomTile(tileFilter);
				}

				if (selectedTile != null) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 3) {
				List<Unit> unitList = new List<Unit>(1);
				unitList.Add(selectedUnit);
				
				int targetX = (int) selectedTile.tileArrayCoordinates.x;
				int targetY = (int) selectedTile.tileArrayCoordinates.y;
				yield return master.StartCoroutine(MoveUnits(unitList, null,
						new Vector2(targetX - unitTileX, targetY - unitTileY), true, true));
				phase++;
			} else {
				isDone = true;
			}
			
			// Random AI choices could repeat the same failure forever, so an AI pass that does not
			// raise the phase stops the effect. A player may step back as often as they like.
			if (previousPhase >= phase && !playerCard && !isDone) {
				Debug.LogError("AI got stuck in phase " + previousPhase + " of card Move Any");
				isDone = true;
			}
		}
		
		// Phase ends at 4 on completion and at 0 on cancel. A forced AI stop leaves it at 1 to 3
		// and counts as failure.
		cardEffectSuccess = phase > 3;
	}

	/// <summary>
	/// The player's card is discarded while a free card is drawn into the same hand slot. An AI
	/// card does nothing here but still reports success.
	/// </summary>
	private IEnumerator Improvisation(Card card, bool playerCard) 
	{
		if (playerCard) {
			// The slot index is read before CardToDiscard starts, and it is passed to
			// DrawFreeEnlargedCard.
			int handIndex = card.HandIndex;
			CardManager.Instance().DisableVisibleCards();
			// This call is not yielded, so the discard animation runs at the same time as the
			// draw, which the effect does wait for.
			master.StartCoroutine(CardManager.Instance().CardToDiscard(card, false));
			
			yield return master.StartCoroutine(CardManager.Instance().DrawFreeEnlargedCard(handIndex));
			CardManager.Instance().EnableVisibleCards();
		}
		cardEffectSuccess = true;
	}

	/// <summary>
	/// Moves one unit two tiles, either straight along x or diagonally by two in both axes. The
	/// move is made as two single pushes so that units in the path are shoved. An on-screen Done
	/// button lets the player end the effect early.
	/// </summary>
	private IEnumerator MountedMove(bool playerCard) 
	{
		Unit firstSelectedUnit = null;
		Tile firstSelectedTile = null;
		int phase = 1;
		bool isDone = false;
		int unitTileX = 0;
		int unitTileY = 0;
		List<Unit> movedUnits = new List<Unit>();
		int movedDirectionX = 0;
		int movedDirectionY = 0;
		
		UIHelp.UIFadeButton only1MoveButton = UIHelp.CreateUIFadeButton(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		only1MoveButton.addText(Master.FONT2, "Done\nmoving", 0.7f * Master.uiScale2, Color.white);
		only1MoveButton.setSize(only1MoveButton.width * Master.uiScale2, only1MoveButton.height * Master.uiScale2);
		only1MoveButton.positionFromTop(0.78f, -0.2f);
		only1MoveButton.FadeInstantly(false);
		// The handler captures the local isDone. The Stop calls end any selection that is waiting,
		// so the loop can see isDone as soon as that coroutine returns. The check keeps a second
		// press from doing anything.
		only1MoveButton.onTouchUpInside += a => {
			if (!isDone) {
				isDone = true;
				StopPlayerSelectingUnit();
				StopPlayerSelectingTile();
			}
		};

		while (!isDone) {
			int previousPhase = phase;
			if (phase == 1) {
				if (playerCard) {
					yield return master.StartCoroutine(PlayerSelectUnit(
						playerUnits,
						CanUnitBeMountedMove,
						"Select a cavalry unit"));
					firstSelectedUnit = lastPlayerSelectedUnit;
				} else {
					firstSelectedUnit = SelectRandomUnit(enemyUnits, CanUnitBeMountedMove);
				}

				if (firstSelectedUnit != null) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 2) {
				// Tutorial step 15 advances once a unit has been chosen.
				if (Tutorial.state == Tutorial.State.STEP_15) {
					ChangeTutorialState(Tutorial.State.STEP_16);
				}
				
				Tile unitTile = firstSelectedUnit.currentTile;
				unitTileX = (int) unitTile.tileArrayCoordinates.x;
				unitTileY = (int) unitTile.tileArrayCoordinates.y;

				Predicate<Tile> tileFilter = t => {
					int deltaX = (int) t.tileArrayCoordinates.x - unitTileX;
					int deltaY = (int) t.tileArrayCoordinates.y - unitTileY;
					// Accepts deltas with |dx|=2 and dy equal to 0 or ±2, and CanPushUnits checks
					// the full two-tile delta. From (3,2) this allows (5,2), (1,2), (5,4), (1,0),
					// (5,0) and (1,4), but not (3,4), because dx must be 2.
					return Mathf.Abs(deltaX) == 2 && (deltaY == 0 || Mathf.Abs(deltaY) == 2)
							&& CanPushUnits((int) unitTileX, (int) unitTileY,
							deltaX, deltaY, true, true, true);
				};
				
				// During tutorial step 16 the filter is replaced so that only the tile at (+2,+2)
				// can be chosen.
				if (Tutorial.state == Tutorial.State.STEP_16) {
					tileFilter = t => {
						int deltaX = (int) t.tileArrayCoordinates.x - unitTileX;
						int deltaY = (int) t.tileArrayCoordinates.y - unitTileY;
						return deltaX == 2 && deltaY == 2
								&& CanPushUnits((int) unitTileX, (int) unitTileY,
								deltaX, deltaY, true, true, true);
					};
				}
				
				if (playerCard) {
					firstSelectedUnit.ShowAsSelected(true);
					yield return master.StartCoroutine(PlayerSelectTile(tileFilter,
							"Select an nearby\n tile to move to"));
					firstSelectedTile = lastPlayerSelectedTile;
					firstSelectedUnit.ShowAsSelected(false);
				} else {
					firstSelectedTile = SelectRandomTile(tileFilter);
				}

				if (firstSelectedTile != null) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 3) {
				if (Tutorial.state == Tutorial.State.STEP_16) {
					ChangeTutorialState(Tutorial.State.STEP_17);
				}
				
				// Do the 2 steps movement
				
				int targetX = (int) firstSelectedTile.tileArrayCoordinates.x;
				int targetY = (int) firstSelectedTile.tileArrayCoordinates.y;
				
				movedUnits.Clear();
				// The delta is always 0 or ±2, so halving is exact. For example, (2,-2) gives the
				// unit step (1,-1).
				movedDirectionX = (targetX - unitTileX) / 2;
				movedDirectionY = (targetY - unitTileY) / 2;
				
				// TryPushUnits fills movedUnits with the units to animate, and MoveUnitsOneFrame
				// is polled once per frame until it reports completion. If either step fails, the
				// effect returns to tile selection.
				if (TryPushUnits(unitTileX, unitTileY, movedDirectionX, movedDirectionY, true, true, true, movedUnits)) {
					while (!MoveUnitsOneFrame(movedUnits)) {
						yield return null;
					}
					// Cleared so that the second push collects only its own units.
					movedUnits.Clear();

					// The second step starts one step along, from the tile the unit has just
					// reached.
					if (TryPushUnits(unitTileX + movedDirectionX, unitTileY + movedDirectionY, movedDirectionX, movedDirectionY, true, true, true, movedUnits)) {
						while (!MoveUnitsOneFrame(movedUnits)) {
							yield return null;
						}
						movedUnits.Clear();
						phase++;
					} else {
						Debug.LogWarning("Invalid behavior in MountedMove, could not move the cavalry unit for the second step, this should never happen.");
						phase--;
					}
				} else {
					Debug.LogWarning("Invalid behavior in MountedMove, could not move the cavalry unit for the first step, this should never happen.");
					phase--;
				}
			} else {
				isDone = true;
			}
			
			if (previousPhase >= phase && !playerCard && !isDone) {
				Debug.LogError("AI got stuck in phase " + previousPhase + " of card Mounted Move");
				isDone = true;
			}
		}
		
		only1MoveButton.destroy();
		// Unlike MoveAny, any exit above phase 0 counts as success, including an AI stop in phases
		// 1 to 3.
		cardEffectSuccess = phase > 0;
	}
	
	/// <summary>
	/// Makes one of the owner's units invulnerable and attaches a shield particle to it. The
	/// particle is also kept in shieldEffects.
	/// </summary>
	private IEnumerator GiveProtection(bool playerCard)
	{
		Unit selectedUnit;
		if (playerCard) {
			yield return master.StartCoroutine(PlayerSelectUnit(playerUnits, CanUnitBeProtected,
					"Select a unit to make\ninvulnerable for 1 turn."));
			selectedUnit = lastPlayerSelectedUnit;
		} else {
			selectedUnit = SelectRandomUnit(enemyUnits, CanUnitBeProtected);
		}
		
		if (selectedUnit != null) {
			selectedUnit.isInvulnerable = true;
			
			// Subtracting (0,-75,50) places the effect 75 units above the unit and 50 units toward
			// -z.
			GameObject shielded = (GameObject) GameObject.Instantiate(
					Resources.Load("Prefabs/Particles/CombatState/Shielded"),
					selectedUnit.transform.position - new Vector3(0.0f, -75.0f, 50.0f), Quaternion.identity);
			shielded.transform.parent = selectedUnit.transform;
			shieldEffects.Add(shielded);
			
			yield return new WaitForSeconds(0.3f);
		}
		
		cardEffectSuccess = selectedUnit != null;
	}

	/// <summary>
	/// Shows the remaining discard count, refreshed every frame until remainingPlayerDiscardActions
	/// reaches 0. The do-while draws at least one frame even when the count is already 0.
	/// </summary>
	private IEnumerator DiscardMessage() 
	{
		UITextInstance message = Master.FONT1.addTextInstance("-", 0.0f, 0.0f, 1.00f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		message.positionFromTop(0.02f, 0.0f);
		
		do {
			message.text = "Discard up to " + remainingPlayerDiscardActions + " cards.";
			// PingPong over 0.3 keeps t between 0.7 and 1.0, so the colour pulses between
			// (0.7,0.7,0.7,0.7) and opaque white.
			message.color = Color.Lerp(Color.clear, Color.white, 0.7f + Mathf.PingPong(Time.time, 0.3f));
			yield return null;
		} while (remainingPlayerDiscardActions > 0);
		
		message.destroy();
	}
	
	/// <summary>
	/// Moves a unit backward along x as far as pushing allows: toward -1 for the player and +1 for
	/// the AI. The unit then moves vertically within that column to a tile the player or the AI
	/// chooses.
	/// </summary>
	private IEnumerator SoldierBackUp(bool playerCard) 
	{
		Unit selectedUnit = null;
		Tile selectedTile = null;
		int phase = 1;
		bool isDone = false;
		int unitTileX = 0;
		int unitTileY = 0;
		int directionX = playerCard ? -1 : 1;
		
		while (!isDone) {
			int previousPhase = phase;
			if (phase == 1) {
				if (playerCard) {
					yield return master.StartCoroutine(PlayerSelectUnit(
							playerUnits,
							CanUnitBeSoldierBackUp,
							"Select a warrior to move"));
					selectedUnit = lastPlayerSelectedUnit;
				} else {
					selectedUnit = SelectRandomUnit(enemyUnits, CanUnitBeSoldierBackUp);
				}

				if (selectedUnit != null) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 2) {
				Tile unitTile = selectedUnit.currentTile;
				unitTileX = (int) unitTile.tileArrayCoordinates.x;
				unitTileY = (int) unitTile.tileArrayCoordinates.y;

				int targetX = unitTileX;
				int pushedUnits = 0;
				// Scans outward from the unit. Empty tiles move targetX forward, movable units are
				// counted as being pushed ahead, and an immovable unit or the board edge stops the
				// scan. For the player at x=5 with a movable unit at x=3 and empty tiles down to
				// x=0, the scan ends with targetX=1 and the pushed unit at x=0.
				while (IsValidCombatCoordinate(targetX + (pushedUnits + 1) * directionX, unitTileY)) {
					Unit unitOnTile = combatTiles[targetX + (pushedUnits + 1) * directionX, unitTileY].unitOnThisTile;
					if (unitOnTile != null) {
						if (unitOnTile.CanMove(true)) {
							pushedUnits++;
						} else {
							break;
						}
					} else {
						targetX += directionX;
					}
				}
				bool hasMovedX = targetX != unitTileX;
				
				// Limits the choice to column targetX. If no horizontal move is possible, the
				// target must change y, so the move is never empty. Pushing is checked from the
				// landing tile at (targetX, unitTileY).
				Predicate<Tile> tileFilter = t => t.tileArrayCoordinates.x == targetX
						&& (hasMovedX || (int) (t.tileArrayCoordinates.y - unitTile.tileArrayCoordinates.y) != 0)
						&& CanPushUnits(targetX, unitTileY,
						0, (int) t.tileArrayCoordinates.y - unitTileY, !hasMovedX,
						true, true);
				
				if (playerCard) {
					selectedUnit.ShowAsSelected(true);
					yield return master.StartCoroutine(PlayerSelectTile(tileFilter,
							"Select a\ntile to move to"));
					selectedTile = lastPlayerSelectedTile;
					selectedUnit.ShowAsSelected(false);
				} else {
					selectedTile = SelectRandomTile(tileFilter);
				}

				if (selectedTile != null) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 3) {
				List<Unit> pushedList = new List<Unit>();
				int targetY = (int) selectedTile.tileArrayCoordinates.y;
				// If targetY equals the start row, directionY is unused, because the vertical loop
				// never runs.
				int directionY = targetY - unitTileY < 0 ? -1 : 1;
				// Pushes one step at a time until TryPushUnits refuses. unitTileX follows the unit
				// so that each push starts from its new tile.
				while (TryPushUnits(unitTileX, unitTileY, directionX, 0, true, true, true, pushedList)) {
					unitTileX += directionX;
					while (!MoveUnitsOneFrame(pushedList)) {
						yield return null;
					}
					pushedList.Clear();
				}
				// Compares against the unit's actual tile rather than the counter. A blocked step
				// logs a warning and ends the vertical move, and phase 3 still advances.
				while (targetY != selectedUnit.currentTile.tileArrayCoordinates.y) {
					if (TryPushUnits(unitTileX, unitTileY, 0, directionY, true, true, true, pushedList)) {
						unitTileY += directionY;
						while (!MoveUnitsOneFrame(pushedList)) {
							yield return null;
						}
						pushedList.Clear();
					} else {
						Debug.LogWarning("Could not move unit to target position");
						break;
					}
				}
				phase++;
			} else {
				isDone = true;
			}
			
			if (previousPhase >= phase && !playerCard && !isDone) {
				Debug.LogError("AI got stuck in phase " + previousPhase + " of Card Archers Shift");
				isDone = true;
			}
		}
		
		cardEffectSuccess = phase > 3;
	}
	
	
	/// <summary>
	/// The owner chooses a unit type and a direction, and every unit of that type that passes the
	/// direction predicate moves one tile along y. The owner then gains one discard action for each
	/// unit of that type.
	/// </summary>
	private IEnumerator Shift(bool playerCard) 
	{
		// Unit.Type.Initial serves as the "no type chosen" value.
		Unit.Type shiftType = Unit.Type.Initial;
		
		Predicate<Unit> canUnitBeShiftLeft = null;
		Predicate<Unit> canUnitBeShiftRight = null;
		bool pressedLeftButton = false;
		bool pressedRightButton = false;
		
		int phase = 1;
		bool isDone = false;
		while (!isDone) {
			int previousPhase = phase;
			if (phase == 1) {
				if (playerCard) {
					// Offers only types that have at least one player unit passing CanUnitBeShift.
					Predicate<Unit.Type> typeFilter = t => {
						foreach (Unit unit in playerUnits) {
							if (unit.type == t && CanUnitBeShift(unit)) {
								return true;
							}
						}
						return false;
					};

					yield return master.StartCoroutine(PlayerSelectUnitType(typeFilter, "Shift"));
					shiftType = lastPlayerSelectedUnitType;
				} else {
					Unit randomUnit = SelectRandomUnit(enemyUnits, CanUnitBeShift);
					shiftType = randomUnit != null ? randomUnit.type : Unit.Type.Initial;
				}

				// The AI takes its type from a random enemy unit that can be shifted.
				if (shiftType != Unit.Type.Initial) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 2) {
				canUnitBeShiftLeft = CanUnitBeShiftLeftPredicate(shiftType);
				canUnitBeShiftRight = CanUnitBeShiftRightPredicate(shiftType);
				
				pressedLeftButton = false;
				pressedRightButton = false;
				// This flag is local to the pass, while the left and right flags live outside the
				// loop because phase 3 reads them.
				bool pressedCancelButton = false;
				
				if (playerCard) {
					foreach (Unit unit in playerUnits) {
						if (unit.type == shiftType) {
							unit.ShowAsSelected(true);
						}
					}

					Color disabledColor = new Color(1.00f, 1.00f, 1.00f, 0.25f);

					string unitTypeString;
					if (shiftType == Unit.Type.Cavalry) {
						unitTypeString = "cavalry";
					} else if (shiftType == Unit.Type.Archer) {
						unitTypeString = "archers";
					} else {
						unitTypeString = "warriors";
					}
					
					UITextInstance message = Master.FONT1.addTextInstance("Select a direction to\nmove your " + unitTypeString, 0.0f, 0.0f, 1.00f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
					message.positionFromTop(0.02f, 0.0f);

					UIButton leftButton = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png");
					leftButton.addText(Master.FONT2, "Up", 0.8f * Master.uiScale2, Color.white);
					leftButton.setSize(leftButton.width * Master.uiScale2, leftButton.height * Master.uiScale2);
					leftButton.positionFromTop(0.2f, 0.0f);
					leftButton.onTouchUpInside += a => pressedLeftButton = true;
					
					// A direction in which no unit can shift is greyed out and disabled.
					if (!ExistsUnit(playerUnits, canUnitBeShiftLeft)) {
						leftButton.disabled = true;
						leftButton.color = disabledColor;
						leftButton.text.color = disabledColor;
					}

					UIButton rightButton = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png");
					rightButton.addText(Master.FONT2, "Down", 0.8f * Master.uiScale2, Color.white);
					rightButton.setSize(rightButton.width * Master.uiScale2, rightButton.height * Master.uiScale2);
					rightButton.positionFromTop(0.64f, 0.0f);
					rightButton.onTouchUpInside += a => pressedRightButton = true;
					
					if (!ExistsUnit(playerUnits, canUnitBeShiftRight)) {
						rightButton.disabled = true;
						rightButton.color = disabledColor;
						rightButton.text.color = disabledColor;
					}

					UIButton cancelButton = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png");
					cancelButton.addText(Master.FONT2, "Cancel", 0.7f * Master.uiScale2, Color.white);
					cancelButton.setSize(cancelButton.width * Master.uiScale2, cancelButton.height * Master.uiScale2);
					cancelButton.positionFromTop(0.42f, 0.0f);
					cancelButton.onTouchUpInside += a => pressedCancelButton = true;

					// Waits one frame at a time for a button handler to set its captured flag,
					// pulsing the prompt as it does.
					while (!(pressedLeftButton || pressedRightButton || pressedCancelButton)) {
						message.color = Color.Lerp(Color.clear, Color.white, 0.7f + Mathf.PingPong(Time.time, 0.3f));
						yield return null;
					}

					foreach (Unit unit in playerUnits) {
						if (unit.type == shiftType) {
							unit.ShowAsSelected(false);
						}
					}
					
					message.destroy();
					cancelButton.destroy();
					leftButton.destroy();
					rightButton.destroy();
				} else {
					// The AI takes right if no unit can go left, left if none can go right, and
					// otherwise flips a coin. Since it always picks a direction, its phase always
					// advances.
					if (!ExistsUnit(enemyUnits, canUnitBeShiftLeft)) {
						pressedLeftButton = false;
					} else if (!ExistsUnit(enemyUnits, canUnitBeShiftRight)) {
						pressedLeftButton = true;
					} else {
						pressedLeftButton = UnityEngine.Random.value > 0.5f;
					}

					pressedRightButton = !pressedLeftButton;
				}

				if (pressedLeftButton || pressedRightButton) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 3) {
				Predicate<Unit> unitFilter;
				if (pressedLeftButton) {
					unitFilter = canUnitBeShiftLeft;
				} else {
					unitFilter = canUnitBeShiftRight;
				}

				// Player left (Up) gives y+1 and player right gives y-1. For the AI the mapping is
				// reversed, so left gives y-1.
				yield return master.StartCoroutine(MoveUnits(playerCard ? playerUnits : enemyUnits, unitFilter,
						new Vector2(0, pressedLeftButton == playerCard ? 1 : -1), true, true));
				
				if (playerCard) {
					// Counts every unit of the chosen type, not just those that moved. Three
					// archers add 3 even if only two shifted.
					remainingPlayerDiscardActions += playerUnits.Count(u => u.type == shiftType);
				} else {
					remainingEnemyDiscardActions += enemyUnits.Count(u => u.type == shiftType);
				}
				phase++;
			} else {
				isDone = true;
			}
			
			if (previousPhase >= phase && !playerCard && !isDone) {
				Debug.LogError("AI got stuck in phase " + previousPhase + " of Card Archers Shift");
				isDone = true;
			}
		}
		
		cardEffectSuccess = phase > 0;
	}

	/// <summary>
	/// Walks a chosen archer straight to a target tile, with no pushing, and rotates it back to
	/// face front afterward.
	/// </summary>
	private IEnumerator AllArchersRetreat(bool playerCard) 
	{
		Unit selectedUnit = null;
		Tile selectedTile = null;
		int phase = 1;
		bool isDone = false;
		while (!isDone) {
			int previousPhase = phase;
			if (phase == 1) {
				if (playerCard) {
					yield return master.StartCoroutine(PlayerSelectUnit(
							playerUnits,
							CanUnitBeArcherRetreat,
							"Select an archer to move"));
					selectedUnit = lastPlayerSelectedUnit;
				} else {
					selectedUnit = SelectRandomUnit(enemyUnits, CanUnitBeArcherRetreat);
				}

				if (selectedUnit != null) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 2) {
				// The target must be empty, and the next tile along x (+1 for the player, -1 for
				// the AI) must hold another of the owner's units that is not an archer type. The
				// filter sets no distance limit. For the player, (2,3) qualifies when (3,3) holds
				// their warrior.
				Predicate<Tile> tileFilter = t => {
					int tileArrayCoordinateX = (int) t.tileArrayCoordinates.x;
					int tileArrayCoordinateY = (int) t.tileArrayCoordinates.y;
					if (!IsValidCombatCoordinate(tileArrayCoordinateX, tileArrayCoordinateY)) {
						return false;
					}

					int secondTileArrayCoordinateX = tileArrayCoordinateX + (playerCard ? 1 : -1);
					int secondTileArrayCoordinateY = tileArrayCoordinateY;
					
					if (!IsValidCombatCoordinate(secondTileArrayCoordinateX, secondTileArrayCoordinateY)) {
						return false;
					}

					Tile secondTile = combatTiles[secondTileArrayCoordinateX, secondTileArrayCoordinateY];
					Unit secondTileUnitOnThisTile = secondTile.unitOnThisTile;
					
					return t.unitOnThisTile == null && secondTileUnitOnThisTile != null
							&& secondTileUnitOnThisTile.playerUnit == playerCard
							&& secondTileUnitOnThisTile != selectedUnit
							&& !archerTypes.Contains(secondTileUnitOnThisTile.type);
				};
				
				if (playerCard) {
					selectedUnit.ShowAsSelected(true);
					yield return master.StartCoroutine(PlayerSelectTile(tileFilter,
							"Select a tile\n to move to"));
					selectedTile = lastPlayerSelectedTile;
					selectedUnit.ShowAsSelected(false);
				} else {
					selectedTile = SelectRandomTile(tileFilter);
				}

				if (selectedTile != null) {
					phase++;
				} else {
					phase--;
				}
			} else if (phase == 3) {
				List<Unit> unitList = new List<Unit>(1);
				unitList.Add(selectedUnit);
				
				// Setting targetTile gives MoveUnitsOneFrame the destination. The unit turns
				// toward the tile before the walk animation starts.
				selectedUnit.targetTile = selectedTile;
				yield return master.StartCoroutine(selectedUnit.RotateToTarget(selectedTile.tileArrayCoordinates));
				
				selectedUnit.PlayAnimation(Unit.AnimationType.Walk);
				while (!MoveUnitsOneFrame(unitList)) {
					yield return null;
				}
				selectedUnit.PlayAnimation(Unit.AnimationType.Idle);
				
				// Called without waiting, so the phase finishes right away.
				RotateBackToFrontDelayed(selectedUnit);
				phase++;
			} else {
				isDone = true;
			}
			
			if (previousPhase >= phase && !playerCard && !isDone) {
				Debug.LogError("AI got stuck in phase " + previousPhase + " of card Archers Retreat");
				isDone = true;
			}
		}
		
		cardEffectSuccess = phase > 3;
	}
	
	
	/// <summary>
	/// Runs at once with no selection: each unit on the owner's side gets WillNotMoveOneTurn(true),
	/// and the effect always succeeds.
	/// </summary>
	private void AllRetreat(bool playerCard)
	{
		foreach (Unit unit in (playerCard ? playerUnits : enemyUnits)) {
			unit.WillNotMoveOneTurn(true);
		}
		cardEffectSuccess = true;
	}
	
	
	private IEnumerator Copy(bool playerCard) {
		// The slot index comes from the card that is selected when the effect starts, and it is
		// read before the player picks the card to copy.
		int copiedHandIndex = CardManager.Instance().GetSelectedCard().HandIndex;
		List<Card> copiedCards = new List<Card>();
		if (playerCard) {
			// The player may pick one card that is not Unique. The AI never copies, so an AI Copy
			// always fails.
			yield return master.StartCoroutine(PlayerSelectCardsFromHand(1, "Copy",
					c => c.CardCategory != Card.Category.Unique,
					c => "Select a card to copy"));
			copiedCards = lastPlayerSelectedCards;
		} else {
			copiedCards = null;
		}
		
		if (copiedCards != null) {
			foreach (Card card in copiedCards) {
				Card copiedCard = CardManager.Instance().CopyCard(card, copiedHandIndex);
				// The copy's shrink is not awaited while the original's is, so both shrink
				// together.
				master.StartCoroutine(copiedCard.ShrinkCardToHand());
				yield return master.StartCoroutine(card.ShrinkCardToHand());
			}
			copiedCards.Clear();
			cardEffectSuccess = true;
			yield return new WaitForSeconds(0.1f);
		} else {
			cardEffectSuccess = false;
		}
	}
	
	
	private IEnumerator Trash(bool playerCard) 
	{
		List<Card> trashedCards = new List<Card>();
		if (playerCard) {
			// The player picks up to three cards, and app is the number picked so far. At app=2
			// the prompt reads "Select a last card to purge"; at app=1 the finish button reads
			// "Purge only 1 card", and at app=2 it reads "Purge only 2 cards".
			yield return master.StartCoroutine(PlayerSelectCardsFromHand(3, "Purge", c => true,
					app => app == 0 ? "Select a card to purge" : (app == 1 ? "Select another card to purge" : "Select a last card to purge"),
					app => app == 0 ? "Purge no cards" : "Purge only " + app + " card" + (app == 1 ? string.Empty : "s"),
					true));
			trashedCards = lastPlayerSelectedCards;
		} else {
			trashedCards = null;
		}
		
		if (trashedCards != null) {
			if (playerCard) {
				// Each card's removal animation must finish before RemoveInstantly is called. The
				// cards leave CardManager only in the next loop, after all of them are gone from
				// view.
				foreach (Card card in trashedCards) {
					Profile.cardsTrashed++;
					while (card.IsBeingRemoved) {
						yield return null;
					}
					card.RemoveInstantly();
				}

				foreach (Card card in trashedCards) {
					CardManager.Instance().RemoveCard(card);
				}
				trashedCards.Clear();
				
				yield return new WaitForSeconds(0.1f);
			}
			// Any list that is not null counts as success, even an empty one. The AI gets null and
			// fails.
			cardEffectSuccess = true;
		} else {
			cardEffectSuccess = false;
		}
	}

	/// <summary>
	/// The player targets enemy units, and the AI targets the player's units. paralyzedForTurns is
	/// set to PARALYZE_DURATION rather than added to, so a second paralyze restarts the count.
	/// </summary>
	private IEnumerator Paralyze(bool playerCard) 
	{
		Unit selectedUnit;
		if (playerCard) {
			yield return master.StartCoroutine(PlayerSelectUnit(enemyUnits, CanUnitBeParalyzed,
					"Select an enemy unit to paralyze"));
			selectedUnit = lastPlayerSelectedUnit;
		} else {
			selectedUnit = SelectRandomUnit(playerUnits, CanUnitBeParalyzed);
		}
		
		if (selectedUnit != null) {
			SoundManager.Instance().PlayDelayedSoundClip("Paralyze");
			selectedUnit.paralyzedForTurns = TuningParameters.PARALYZE_DURATION;
			yield return new WaitForSeconds(0.6f);
		}

		cardEffectSuccess = selectedUnit != null;
	}

	private IEnumerator Zap(bool playerCard) 
	{
		Unit selectedUnit;
		if (playerCard) {
			yield return master.StartCoroutine(PlayerSelectUnit(enemyUnits, CanUnitBeZapped,
					"Select an enemy unit to zap"));
			selectedUnit = lastPlayerSelectedUnit;
		} else {
			selectedUnit = SelectRandomUnit(playerUnits, CanUnitBeZapped);
		}
		
		if (selectedUnit != null) {
			// The particle sits 75 units toward -z from the unit and is turned 180 degrees about
			// z.
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/CombatState/ZapParticle"),
					selectedUnit.transform.position - new Vector3(0.0f, 0.0f, 75.0f), Quaternion.Euler(0.0f, 0.0f, 180.0f));
			
			int zapDamage = TuningParameters.ZAP_DAMAGE;
			// Not awaited, so the damage plays out while the push below runs.
			master.StartCoroutine(LowerHP(selectedUnit, zapDamage, 0, 0.0f, false));
			SoundManager.Instance().PlayDelayedSoundClip("Lighting Zap");

			List<Unit> unitList = new List<Unit>();
			unitList.Add(selectedUnit);
			// The zapped unit is pushed one tile: +1 in x for a player card and -1 for an AI card.
			int directionX = playerCard ? 1 : -1;
			yield return master.StartCoroutine(MoveUnits(unitList, null, new Vector2(directionX, 0), true, true));
			yield return new WaitForSeconds(0.2f);

			cardEffectSuccess = true;
		} else {
			cardEffectSuccess = false;
		}
	}
}
