/*
 * Runs the world-map end of turn: EndTurnBehaviour advances the turn, hands out periodic cards and
 * achievements, gathers resources, updates cities and armies, then resolves attacks that are due.
 * It then starts EndTurnBehaviourAfterAttacks, which moves armies, spawns monster armies, spreads
 * nests, refreshes the UI and lighting and checks for defeat. The coroutines share
 * endTurnBehaviourBusy, goingToBattle and the windowVisible / Tutorial.messageOpened pair; after
 * any step that may open a window they poll each frame until both flags clear. A pending battle
 * stops the chain, and ContinueEndLogic later runs the level-up and attack steps again. Destroying
 * a nest regrows its 3x3 area, and new nests are placed by a random draw among equally weighted
 * tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AchievementType = AchievementManager.AchievementType;
using Object = UnityEngine.Object;

public partial class LevelState : GameState {
	/// <summary>
	/// Removes the nest's armies and attacks, plays effects, counts it toward achievements and
	/// leaves a ruin, then unregisters and destroys the nest and regrows the tiles around it; the
	/// 1.25 s and 0.5 s waits space out the effects.
	/// </summary>
	IEnumerator DestroyMonsterNest(MonsterNest monsterNest, bool battleHappened) {
		// Walks backwards so RemoveAt(i) never shifts an entry that has not been visited yet.
		for(int i = AttackManager.Instance().monsterArmies.Count - 1; i >= 0; --i) {
			Army army = AttackManager.Instance().monsterArmies[i];
			if(army.baseCity == monsterNest) {
				// Attacks that use this army are dropped before the army itself is destroyed.
				AttackManager.Instance().RemoveAttacksWithArmy(army);
				GameObject upgradeCreation = (GameObject) Object.Instantiate(Resources.Load("Prefabs/Particles/WorldMap/ArmyVanishEffect"),
					new Vector3(AttackManager.Instance().monsterArmies[i].transform.position.x, AttackManager.Instance().monsterArmies[i].transform.position.y, -75), Quaternion.identity);
				Object.Destroy(upgradeCreation, 5);
				army.Destroy();
				AttackManager.Instance().monsterArmies.RemoveAt(i);
			}
		}

		Tile tile = mapTiles[(int) monsterNest.cityArrayCoordinates.x, (int) monsterNest.cityArrayCoordinates.y];
		tile.StopNestAnimation(mapTiles);

		Profile.monsterDensDestroyed++;
		// Only the highest threshold reached is requested on each call, so at a count of 12 only
		// the 10-nest achievement is unlocked; the lower ones were requested on earlier calls as
		// the count passed them.
		if(Profile.monsterDensDestroyed >= 20) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_20_monster_nests);
		}
		else if(Profile.monsterDensDestroyed >= 10) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_10_monster_nests);
		}
		else if(Profile.monsterDensDestroyed >= 5) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_5_monster_nests);
		}

		// A ruin is created only if the tile does not already hold one.
		if(tile.ruinOnThisTile == null) {
			CreateRuin(tile.tileArrayCoordinates, true);
		}

		yield return new WaitForSeconds(1.25f);

		if(battleHappened) {
			QueueCombatGatheredResources(tile);
		}

		// Quality level 0 skips the particle effect; game state is unaffected.
		if((int) Quality.LEVEL != 0) {
			GameObject nestdestroy = (GameObject) Object.Instantiate(Resources.Load("Prefabs/Particles/WorldMap/nestDestroy"),
				new Vector3(tile.transform.position.x, tile.transform.position.y, -112), Quaternion.Euler(new Vector3(270, 0, 0)));
			Object.Destroy(nestdestroy, 10);
		}

		monsterNestBar.RemoveMonsterNest(monsterNest);

		AttackManager.Instance().RemoveAttacksWithCity(monsterNest);
		// The shrink runs as its own coroutine, and the nest is destroyed 0.5 s into it; the null
		// test uses Unity's overloaded equality, which is also true for an already destroyed
		// object.
		master.StartCoroutine(monsterNest.ShrinkEffect(monsterNest.gameObject.transform, 6f));
		yield return new WaitForSeconds(0.5f);
		if(monsterNest != null) {
			monsterNest.DestroyThisObject();
		}

		monsterNests.Remove(monsterNest);

		tile.cityOnThisTile = null;
		tile.monsterNest = null;

		// Restore the map area around the nest
		for(int y = ((int) tile.tileArrayCoordinates.y) - 1; y < ((int) tile.tileArrayCoordinates.y) + 2; y++) {
			// Covers the 3x3 block centred on the nest, so the nest must not lie on the map border
			// or the array index goes out of range.
			for(int x = ((int) tile.tileArrayCoordinates.x) - 1; x < ((int) tile.tileArrayCoordinates.x) + 2; x++) {
				Tile candidateTile = mapTiles[x, y];
				// Mountains, gem tiles and tiles holding a ruin keep their state.
				if(candidateTile.currentType != TuningParameters.Type.Mountains &&
					candidateTile.currentType != TuningParameters.Type.Gems &&
					candidateTile.ruinOnThisTile == null) {

					if(candidateTile == tile) {
						// Unity's integer Random.Range excludes its upper bound, so the nest tile
						// gets 20 to 29 turns.
						candidateTile.remainingTurns = UnityEngine.Random.Range(20, 30);
						candidateTile.desolate = false;
					}
					else {
						// Always 1 to 20, so the inner test always passes and a desolate neighbour
						// restarts with exactly this many turns.
						int turnsIncrease = UnityEngine.Random.Range(1, 21);
						if(candidateTile.desolate) {
							if(turnsIncrease > 0) {
								candidateTile.remainingTurns = turnsIncrease;
								candidateTile.desolate = false;
							}
						}
						else {
							candidateTile.remainingTurns += turnsIncrease;
						}
						// The cap is the tile's startingRemainingTurns, or 33 to 53 if that is not
						// positive; e.g. 40 + 15 = 55 with a start of 45 clamps to 45, and the
						// result is never below 1.
						int baseTurns = 33;
						int variationTurns = 20;
						int max = candidateTile.startingRemainingTurns;
						if(max <= 0) {
							max = baseTurns + UnityEngine.Random.Range(0, variationTurns + 1);
						}
						candidateTile.remainingTurns = Mathf.Clamp(candidateTile.remainingTurns, 1, max);
					}

					// Reapplies the tile's current type now that its turn counters have changed.
					candidateTile.ChangeToType(candidateTile.currentType, mapTiles);
				}
			}
		}

		this.specialMonsterNestDestroyCaseInProgress = false;
	}

	/// <summary>
	/// Plays an upgrade effect on the city; of all the upgrades, only Farm changes game state here.
	/// </summary>
	void GiveBenefitsForUpgrade(TuningParameters.City_Upgrade upgrade, City city) {
		// Default tilt is 30; Farm and Tower use 270, Keep and Longhouse use 150.
		int rotation = 30;

		if(upgrade == TuningParameters.City_Upgrade.Farm || upgrade == TuningParameters.City_Upgrade.Tower) {
			rotation = 270;
		}
		if(upgrade == TuningParameters.City_Upgrade.Keep || upgrade == TuningParameters.City_Upgrade.Longhouse) {
			rotation = 150;
		}

		if((int) Quality.LEVEL != 0) {
			GameObject upgradeCreation = (GameObject) Object.Instantiate(Resources.Load("Prefabs/Particles/WorldMap/UpgradeCreation"),
				new Vector3(city.transform.position.x, city.transform.position.y, -20), Quaternion.Euler(new Vector3(rotation, 270, 180)));
			Object.Destroy(upgradeCreation, 5);
		}

		switch(upgrade) {
		case TuningParameters.City_Upgrade.Farm:
			// Farm switches the city to the cross-shaped working area, recomputes its worked tiles
			// and towers, marks those tiles as worked, then gathers again and refreshes the city
			// bars.
			city.workingShape = TuningParameters.Shape.farmsCross;

			city.SetWorkedTile(city.workingShape);
			city.UpdateTowersAround();
			ChangeWorkingTiles(city, city.workedTiles, true);

			GatherResourcesFromWorkedTiles(false);
			UpdateCityBars();
			break;
		}
	}

	void EndTurnLogic() {
		// The busy flag keeps a second end-turn chain from starting while one is still running.
		if(!this.endTurnBehaviourBusy) {
			master.StartCoroutine(EndTurnBehaviour());
		}
		if(Tutorial.state == Tutorial.State.STEP_0) {
			ChangeTutorialState(Tutorial.State.STEP_1);
		}
	}

	IEnumerator DiscoverTerrainAndDoEndTurnLogic(Tile tile, int radius, bool firstTime, bool costEnabled) {
		// Set before the 0.25 s camera freeze so EndTurnLogic cannot start another chain during
		// that wait.
		endTurnBehaviourBusy = true;
		DiscoverTerrain(tile, radius, firstTime, costEnabled);
		Scene.cameraCanMove = false;
		yield return new WaitForSeconds(0.25f);
		Scene.cameraCanMove = true;
		yield return master.StartCoroutine(EndTurnBehaviour());
	}

	/// <summary>
	/// Opens the spoils scroll and polls each frame until the card manager leaves SELECT_SPOILS,
	/// then counts one card not yet shown and queues a SPELLS pickup display on the city's tile.
	/// </summary>
	IEnumerator SpoilSelectAndDoAfterUpgradeActions(City city, int upgradeTier) {
		CardManager.Instance().
			OpenRandomCardScroll(CardManager.Mode.SELECT_SPOILS, "Choose one card", true, false);
		while(CardManager.Instance().mode == CardManager.Mode.SELECT_SPOILS) {
			yield return null;
		}
		cardsNotYetVisible++;
		QueueGatheredResources(GetMapTile(city.cityArrayCoordinates),
			GatheredResource.ResourceType.SPELLS, 1, 1, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
		// IndexOf gives -1 if the city is not among the player's cities.
		this.AfterUpgradeActions(playerCities.IndexOf(city), upgradeTier);
	}

	IEnumerator ExploreOutwardsAndDoAfterUpgradeActions(City aroundCity) {
		// Holding windowVisible true makes the other coroutines' wait loops pause during the
		// 24-tile exploration.
		windowVisible = true;
		yield return master.StartCoroutine(ExploreOutwards(aroundCity.cityArrayCoordinates, 24));
		Profile.exploredArea = true;
		windowVisible = false;
		SoundManager.Instance().PlayDelayedSoundClip("Map Explore Improved", false, 0);
		this.AfterUpgradeActions(playerCities.IndexOf(aroundCity));
	}

	IEnumerator ContinueEndLogic() {
		this.endTurnBehaviourBusy = true;

		// Only the first city in list order that will level up is handled; spoils are offered only
		// if it has no upgrades yet and cards are available.
		City upgradeCity = this.playerCities.Find((c) => c.WillLevelUp());
		if(upgradeCity != null) {
			if(CardManager.Instance().HasCardsForSpoils()) {
				if(upgradeCity.upgrades == null || upgradeCity.upgrades.Count == 0) {
					yield return master.StartCoroutine(SpoilSelectAndDoAfterUpgradeActions(upgradeCity, 1));
					while(windowVisible || Tutorial.messageOpened) {
						yield return null;
					}
					this.UpdateCityBars();
				}
			}

			yield return master.StartCoroutine(this.UpdateCities());
			while(windowVisible || Tutorial.messageOpened) {
				yield return null;
			}
			if(this.CanLevelUp) {
				this.ShowPseudovictoryWindow();
			}
			while(windowVisible || Tutorial.messageOpened) {
				// wait for previous windows to close
				yield return null;
			}
			// Leaving for the main menu ends the chain here.
			if(this.goingToMainMenu) {
				yield break;
			}
		}
		yield return master.StartCoroutine(this.ContinueUpdatingCurrentAttacks());

		// Moves on to the after-attack stage only if nothing in between has cleared the busy flag.
		if(this.endTurnBehaviourBusy) {
			master.StartCoroutine(this.EndTurnBehaviourAfterAttacks());
		}
	}

	IEnumerator EndTurnBehaviour() {
		endTurnBehaviourBusy = true;
		Scene.cameraCanMove = false;

		// Stored so the camera target is known during the turn; EndTurnBehaviourAfterAttacks
		// resets it to zero.
		cameraTargetPositionBeforeEndTurn = Camera.main.transform.position;

		Profile.Turns++;

		int totalValor = CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Valor);
		int totalGrit = CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Grit);
		// Every 10th turn adds a card of the scarcer category, or a random one on a tie; e.g. 3
		// Valor against 5 Grit adds Valor.
		if(Profile.Turns % 10 == 0) {
			if(totalValor > totalGrit) {
				CardManager.Instance().AddCard(Card.Type.Grit);
			}
			else if(totalValor < totalGrit) {
				CardManager.Instance().AddCard(Card.Type.Valor);
			}
			else if(UnityEngine.Random.Range(0, 2) == 0) {
				CardManager.Instance().AddCard(Card.Type.Grit);
			}
			else {
				CardManager.Instance().AddCard(Card.Type.Valor);
			}
		}

		// Same pattern as the nest achievements: one request for the highest week threshold
		// reached.
		if(Profile.Turns >= 140) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_140_weeks);
		}
		else if(Profile.Turns >= 100) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_100_weeks);
		}
		else if(Profile.Turns >= 60) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_60_weeks);
		}
		else if(Profile.Turns >= 40) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_40_weeks);
		}

		if(Profile.Turns >= 80 && !Profile.playerAttackedMonster) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_80_week_siege);
		}
		if(Profile.Turns >= 80 && Profile.townsLost == 0) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_defend_the_base);
		}
		if(Profile.Turns >= 50 && !Profile.exploredArea) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_hermit_survivor);
		}

		// The argument is false only on the first turn.
		GatherResourcesFromWorkedTiles(Profile.Turns > 1);

		// Advances the tutorial exactly one turn after step 5b ended.
		if(Tutorial.state == Tutorial.State.STEP_5b && Profile.Turns - turnTutorialStep5Ended == 1) {
			ChangeTutorialState(Tutorial.State.STEP_6);
		}

		while(windowVisible || Tutorial.messageOpened) {
			// wait for previous windows to close
			yield return null;
		}

		// Relies on the tutorial enum's order: cities are not updated while the tutorial is at
		// steps 0 or 1.
		if(Tutorial.state == Tutorial.State.NONE || Tutorial.state > Tutorial.State.STEP_1) {
			yield return master.StartCoroutine(this.UpdateCities());
		}
		while(windowVisible || Tutorial.messageOpened) {
			// wait for previous windows to close
			yield return null;
		}

		AttackManager.Instance().UpdateArmies(this.playerCities);

		if(this.CanLevelUp) {
			this.ShowPseudovictoryWindow();
		}
		while(windowVisible || Tutorial.messageOpened) {
			// wait for previous windows to close
			yield return null;
		}
		if(this.goingToMainMenu) {
			yield break;
		}

		// This overload decrements every attack's turn counter before resolving it.
		yield return master.StartCoroutine(this.UpdateCurrentAttacks());

		while(windowVisible || Tutorial.messageOpened) {
			// wait for previous windows to close
			yield return null;
		}

		Scene.cameraCanMove = true;

		// Not awaited; the new coroutine runs up to its first yield before the tutorial check
		// below.
		master.StartCoroutine(EndTurnBehaviourAfterAttacks());

		if(Profile.material >= TuningParameters.MineStructureType.Cost && Tutorial.state == Tutorial.State.STEP_21b) {
			ChangeTutorialState(Tutorial.State.STEP_22);
		}
	}

	IEnumerator EndTurnBehaviourAfterAttacks() {
		// While a battle is pending the whole stage is skipped, but the stored camera target is
		// still cleared.
		if(!goingToBattle) {
			Scene.cameraCanMove = false;
			this.endTurnBehaviourBusy = true;
			while(windowVisible || Tutorial.messageOpened) {
				// wait for previous windows to close
				yield return null;
			}

			// If an army will arrive, moving finishes first and attacks are resolved again without
			// spending turns, and a battle ends the stage; otherwise armies keep moving while the
			// rest of the stage runs.
			if(AttackManager.Instance().AnArmyWillReachDestination()) {
				yield return master.StartCoroutine(MoveArmies());

				yield return master.StartCoroutine(UpdateCurrentAttacks(0, false));
				while(windowVisible || Tutorial.messageOpened) {
					// wait for previous windows to close
					yield return null;
				}
				if(goingToBattle) {
					yield break;
				}
			}
			else {
				master.StartCoroutine(MoveArmies());
			}

			SpawnMonsterArmies();
			while(windowVisible || Tutorial.messageOpened) {
				// wait for previous windows to close
				yield return null;
			}

			if(Tutorial.state == Tutorial.State.NONE) {
				// Nests spread only outside the tutorial; the 1.7 s wait covers the creation
				// effect when one is shown.
				if(PropagateMonsterNest(false, false)) {
					yield return new WaitForSeconds(1.7f);
				}
			}
			while(windowVisible || Tutorial.messageOpened) {
				// wait for previous windows to close
				yield return null;
			}

			if(turnsLabel2 != null) {
				turnsLabel2.text = Profile.Turns.ToString();
			}

			UpdateCityBars();

			// The first call only enables the cycle, and later calls start it unless it is already
			// running.
			if(dayLightCycleEnabled && !cyclingDaylight) {
				master.StartCoroutine(CycleDayLight());
			}
			dayLightCycleEnabled = true;
			adjustLightColor();

			if(CheckGameOver()) {
				ShowDefeatedWindow();
			}

			Scene.gridLerpParam = 0;
			endTurnBehaviourBusy = false;
			Scene.cameraCanMove = true;
		}
		cameraTargetPositionBeforeEndTurn = Vector3.zero;
	}

	/// <summary>
	/// Unlocks the 85 % exploration achievement and tints the light by the share of explored tiles
	/// that are desolate.
	/// </summary>
	void adjustLightColor() {
		int totalExploredFoliageTiles = 0;
		int totalExploredTiles = 0;
		int totalTiles = 0;

		foreach(Tile tile in mapTiles) {
			if(tile.currentType != TuningParameters.Type.Water) {
				++totalTiles;
			}
			if(tile.explored) {
				++totalExploredTiles;
				if(tile.desolate) {
					++totalExploredFoliageTiles;
				}
			}
		}

		// Explored tiles of any type are divided by the count of non-water tiles.
		if((float) totalExploredTiles / totalTiles >= 0.85f) {
			AchievementManager.Instance().UnlockAchievement(AchievementType.achievement_explore_85_of_the_map);
		}

		// e.g. 40 desolate out of 200 explored gives 20 %, a Lerp factor of 0.3; Color.Lerp clamps
		// the factor, so about 67 % or more gives the full red tint.
		desolationPercentage =
			Mathf.CeilToInt((float) totalExploredFoliageTiles / totalExploredTiles * 100);

		//Find the color light object and change its color, not very efficient.
		GameObject.Find("Color Light").light.color = Color.Lerp(
			new Color(198.0f / 255, 226.0f / 255, 1.0f, 1.0f),
			new Color(1.0f, 1.0f / 255, 1.0f / 255, 1.0f),
			(desolationPercentage * 1.5f / 100));
	}

	bool IsInGuardTowerRange(Tile tile, City cityWithGuardTower) {
		float x = cityWithGuardTower.cityArrayCoordinates.x - tile.tileArrayCoordinates.x;
		float y = cityWithGuardTower.cityArrayCoordinates.y - tile.tileArrayCoordinates.y;
		// Squared distance, so the range is a radius of 8 tiles: an offset of (5,6) gives 61 and
		// is inside, (6,6) gives 72 and is outside.
		return x * x + y * y <= 64;
	}

	bool IsInGuardTowerRange(Tile tile) {
		// True if any player city with a Tower upgrade has the tile in range.
		return playerCities.Exists((City city) => {
			if(city.upgrades == null || !city.upgrades.Contains(TuningParameters.City_Upgrade.Tower)) {
				return false;
			}
			return IsInGuardTowerRange(tile, city);
		});
	}

	/// <summary>
	/// Acts only while there are fewer than six nests, and returns true only when the animated
	/// creation was started. It first looks for a free desolate tile, then makes land desolate if
	/// none exists, and as a last resort retries the search with the stricter CheckToFoundCity
	/// argument.
	/// </summary>
	bool PropagateMonsterNest(bool hasExploredRequirement, bool exploredRequirement) {
		bool showedPopup = false;

		// Create a new monster nest while there are fewer than six.
		if(monsterNests.Count < 6) {
			Tile soonCityTile = null;
			float leastWeight = 0;
			float totalWeight = 0;

			foreach(Tile t in mapTiles) {
				if(t.desolate &&
					!t.cityTile &&
					!t.attachedToCity &&
					CheckToFoundCity(t, true, false)) {
					float weight = 1f;
					float quality = 1f;
					// When the explored requirement applies, matching tiles get weight -1 and so
					// win over all others.
					bool exploredCriterion = hasExploredRequirement && t.explored == exploredRequirement;
					if(exploredCriterion) {
						weight = -1f;
					}

					// A lower weight resets the draw; equal weights are kept by reservoir
					// sampling: with k tied tiles, totalWeight is k and Random.Range(0, k) <= 1
					// swaps with chance 1/k (e.g. 1/3 for the third), so every tied tile is
					// equally likely.
					if(soonCityTile == null || weight < leastWeight) {
						totalWeight = quality; // used mainly for randomly selecting the tile when multiple options.
						leastWeight = weight;
						soonCityTile = t;
					}
					else if(weight == leastWeight) {
						totalWeight += quality;
						if(UnityEngine.Random.Range(0f, totalWeight) <= quality) {
							soonCityTile = t;
						}
					}
				}
			}
			if(soonCityTile != null) {
				// A nest that the player can see, because it is explored or within tower range,
				// gets the animated creation after turn 1; otherwise it appears instantly.
				if((soonCityTile.explored || IsInGuardTowerRange(soonCityTile)) && Profile.Turns > 1) {
					master.StartCoroutine(MonsterNestCreationEffect(soonCityTile));
					showedPopup = true;
				}
				else {
					CreateMonsterNest(soonCityTile, "");
				}
			}
			else {
				// No nest is placed in this case; a random free Default tile is chosen with the
				// same sampling.
				totalWeight = 0; // Pick a random tile that isn't desolate and isn't attached to a city
				foreach(Tile tile in mapTiles) {
					if(tile.currentType == TuningParameters.Type.Default &&
						!tile.desolate &&
						!tile.attachedToCity) {
						float quality = 1f;
						totalWeight += quality;
						if(UnityEngine.Random.Range(0f, totalWeight) <= quality) {
							soonCityTile = tile;
						}
					}
				}
				if(soonCityTile != null) {
					if(soonCityTile.explored) {
						// An explored tile advances through AdvanceLand; an unexplored one becomes
						// desolate at once with zero turns left.
						soonCityTile.AdvanceLand(mapTiles);
					}
					else {
						soonCityTile.desolate = true;
						soonCityTile.remainingTurns = 0;
					}
				}
				else {
					// The last retry: leastWeight and totalWeight are still at their start values
					// because no tile matched before.
					foreach(Tile t in mapTiles) {
						if(t.desolate &&
							!t.cityTile &&
							!t.attachedToCity &&
							CheckToFoundCity(t, true, true)) {
							float weight = 1f;
							float quality = 1f;
							bool exploredCriterion = hasExploredRequirement && t.explored == exploredRequirement;
							if(exploredCriterion) {
								weight = -1f;
							}

							if(soonCityTile == null || weight < leastWeight) {
								totalWeight = quality; // used mainly for randomly selecting the tile when multiple options.
								leastWeight = weight;
								soonCityTile = t;
							}
							else if(weight == leastWeight) {
								totalWeight += quality;
								if(UnityEngine.Random.Range(0f, totalWeight) <= quality) {
									soonCityTile = t;
								}
							}
						}
					}
					if(soonCityTile != null) {
						// A ruin on the chosen tile is removed from the list and destroyed before
						// the nest takes its place.
						Ruin ruin = soonCityTile.ruinOnThisTile;
						if(ruin != null) {
							ruins.Remove(ruin);
							soonCityTile.ruinOnThisTile = null;
							Object.Destroy(ruin.gameObject);
						}

						if((soonCityTile.explored || IsInGuardTowerRange(soonCityTile)) && Profile.Turns > 1) {
							master.StartCoroutine(MonsterNestCreationEffect(soonCityTile));
							showedPopup = true;
						}
						else {
							CreateMonsterNest(soonCityTile, "");
						}
					}
				}
			}
			// Counts every call made while there were fewer than six nests, whether or not a nest
			// was placed.
			spawnCounter++;
		}
		return showedPopup;
	}

	void MonsterNestUpgrade() {
		foreach(MonsterNest den in monsterNests) {
			den.TurnsActive++;
		}
	}

	/// <summary>
	/// Splits the map into four corner quadrants with a 2-tile band around the middle, which
	/// returns 5; e.g. on a 40x40 map (10,30) gives 2 and (19,5) gives 5.
	/// </summary>
	int CheckQuadrant(Vector3 input) {
		Vector3 mapMiddle = new Vector3(mapTiles.GetLength(0) / 2, mapTiles.GetLength(1) / 2, 0);

		//Quadrant1
		if(input.x < mapMiddle.x - 2 && input.y < mapMiddle.y - 2) {
			return 1;
		}
		//Quadrant2
		else if(input.x < mapMiddle.x - 2 && input.y > mapMiddle.y + 2) {
			return 2;
		}
		//Quadrant3
		else if(input.x > mapMiddle.x + 2 && input.y < mapMiddle.y - 2) {
			return 3;
		}
		//Quadrant4
		else if(input.x > mapMiddle.x + 2 && input.y > mapMiddle.y + 2) {
			return 4;
		}
		else {
			return 5;
		}
	}

	Vector2 FindSpawnOffset() {
		int IX = (int) selectedTile.tileArrayCoordinates.x;
		int IY = (int) selectedTile.tileArrayCoordinates.y;
		int x, y;

		// The first explored neighbour, tried in the order -x, -y, +x, +y, puts the offset 2 tiles
		// to the opposite side; the other axis is -2 to 1. With no explored neighbour the offset
		// is zero, and selectedTile must not lie on the border.
		if(mapTiles[IX - 1, IY].explored) {
			x = 2;
			y = UnityEngine.Random.Range(-2, 2);
		}
		else if(mapTiles[IX, IY - 1].explored) {
			x = UnityEngine.Random.Range(-2, 2);
			y = 2;
		}
		else if(mapTiles[IX + 1, IY].explored) {
			x = -2;
			y = UnityEngine.Random.Range(-2, 2);
		}
		else if(mapTiles[IX, IY + 1].explored) {
			x = UnityEngine.Random.Range(-2, 2);
			y = -2;
		}
		else {
			x = 0;
			y = 0;
		}

		return new Vector2(x, y);
	}

	void SpawnMonsterArmies() {
		// Armies spawn only on turns where Turns % 7 is 0 or 3 (3, 7, 10, 14 and so on), with a
		// player city and no tutorial running.
		if(playerCities.Count == 0 || (Profile.Turns % 7 != 0 && Profile.Turns % 7 != 3) || Tutorial.state != Tutorial.State.NONE) {
			return;
		}
		MonsterNest selectedMonsterNest = SelectionHelp.SelectRandomElement(monsterNests, 
			mn => AttackManager.Instance().monsterArmies.Find(a => a.currentTile.tileArrayCoordinates == mn.cityArrayCoordinates) == null);
		if(selectedMonsterNest != null) {
			AttackManager.Instance().AddArmy(selectedMonsterNest, ArmySizeForMonsterNest(selectedMonsterNest), true);
		}
	}

	void LoadAndCreateEnemyCities() {
		// Entries are separated by '|'; empty entries, such as one after a trailing separator, are
		// skipped.
		string[] entries = Profile.LoadEnemyCities().Split('|');
		enemyCities.Clear();
		for(int i = 0; i < entries.Length; i++) {
			if(entries[i] != string.Empty) {
				// Each city is created at tile (0,0), then placed by its own coordinates at 100 *
				// pixelRatio per tile and linked to that tile.
				City c = CreateCityInstantly(mapTiles[0, 0], "", true, entries[i], true);
				c.transform.position =
					new Vector3(c.cityArrayCoordinates.x * 100 * pixelRatio, c.cityArrayCoordinates.y * 100 * pixelRatio, -20);
				c.transform.localScale = new Vector3(pixelRatio * 185, 1, pixelRatio * 185);
				mapTiles[(int) c.cityArrayCoordinates.x, (int) c.cityArrayCoordinates.y].cityOnThisTile =
					c;
				string battleFlagStr = "City_Flag_Blue";
				c.transform.Find("Flag").renderer.material = (Material) Resources.Load("Materials/Cities/" + battleFlagStr);
			}
		}
	}

	bool CheckTroopTotals(List<Unit.Type> units, int troopsToBePurchased) {
		// A city holds at most 9 units, counting those being bought.
		if(units.Count + troopsToBePurchased > 9) {
			return false;
		}
		return true;
	}

	#region attacking

	bool CityHasUnits(City city) {
		if(city == null) {
			return false;
		}
		if(city.playerType == City.PlayerType.Player) {
			// Any player city counts the shared Profile.playerUnits list.
			return Profile.playerUnits.Count > 0;
		}
		// The exact-type test excludes subclasses of MonsterNest.
		if(city.playerType == City.PlayerType.Monster && city.GetType() == typeof(MonsterNest)) {
			return ((MonsterNest) city).monsters.Count > 0;
		}
		return false;
	}

	IEnumerator MoveArmies() {
		// Calls the manager's step once per frame until it reports no further movement.
		while(AttackManager.Instance().MoveArmies()) {
			yield return null;
		}
	}

	IEnumerator UpdateCurrentAttacks() {
		return UpdateCurrentAttacks(0, true);
	}

	/// <summary>
	/// Resolves each attack whose turns have run out: one with an empty source is cancelled, one
	/// whose target has no units is won without combat, and any other opens the combat window and
	/// stops the loop with goingToBattle set, leaving later attacks in the list.
	/// </summary>
	IEnumerator UpdateCurrentAttacks(int startIndex, bool updateTurns) {
		List<Attack> attackList = AttackManager.Instance().attackList;
		int i = startIndex;
		while(i < attackList.Count) {
			Attack attack = attackList[i];
			if(updateTurns) {
				attack.turns--;
			}
			if(attack.turns <= 0) {
				if(attack.sourceCity != null && !CityHasUnits(attack.sourceCity)) {
					// When the target is an army, its base city stands in for the target.
					City targetCity = attack.targetCity != null ? attack.targetCity : attack.targetArmy.baseCity;
					yield return master.StartCoroutine(ShowBattleCancelled(targetCity, attack.sourceCity));
					AttackManager.Instance().RemoveAttack(i);
					// Offsets the ++i below so the entry that moved into slot i is checked next.
					--i;
				}
				else if((attack.targetCity != null && !CityHasUnits(attack.targetCity)) || Tutorial.state == Tutorial.State.STEP_20c) {
					// Earlier attacks that involve the fallen target are removed; each removal
					// shifts the current attack down as well, hence both indices are decremented.
					for(int j = 0; j < i; ++j) {
						Attack otherAttack = attackList[j];
						if(attack.targetCity != null && (
								otherAttack.targetCity == attack.targetCity ||
								otherAttack.sourceCity == attack.targetCity ||
								(otherAttack.sourceArmy != null && otherAttack.sourceArmy.baseCity == attack.targetCity) ||
								(otherAttack.targetArmy != null && otherAttack.targetArmy.baseCity == attack.targetCity))) {
							AttackManager.Instance().RemoveAttack(j);
							--j;
							--i;
						}
					}
					if(Tutorial.state == Tutorial.State.STEP_20c) {
						this.HideBattleAwardedResources();
						// In tutorial step 20c the target is cast to MonsterNest and destroyed
						// directly.
						yield return master.StartCoroutine(this.DestroyMonsterNest((MonsterNest) attack.targetCity, true));
					}
					else {
						City target = attack.targetCity != null ? attack.targetCity : attack.targetArmy.baseCity;
						City source = attack.sourceCity != null ? attack.sourceCity : attack.sourceArmy.baseCity;
						yield return master.StartCoroutine(ShowDestroyedPopup(target, source, false));
					}
				}
				else {
					if(attack.SourceIsPlayer) {
						Profile.playerAttackedMonster = true;
					}
					ShowEnterCombatWindow(attack);
					goingToBattle = true;
					break;
				}
			}
			++i;
		}
	}
	#endregion
}
