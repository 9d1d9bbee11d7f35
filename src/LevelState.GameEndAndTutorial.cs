/*
 * Builds and tears down the victory and defeat windows, places the starting resource tiles, runs
 * short camera coroutines and steps the tutorial forward. Both windows store their sprites, labels
 * and buttons in the same shared fields and set windowVisible, so only one can be open at a time
 * and each must be closed by its own Close method. The defeat window also submits the victory
 * points to a store leaderboard and logs analytics events before drawing. TutorialBehaviour acts
 * only when the tutorial reports a closed message, and then either moves to the next state or
 * shows the hint that waits for the player's action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class LevelState : GameState
{
	/// <summary>
	/// Raises the current emperor's level and saves before any UI is built, so the text at the
	/// Level line already shows the new level and the save holds it even if the window is never
	/// closed.
	/// </summary>
	private void ShowPseudovictoryWindow()
	{
		EmperorManager.Instance().current.Level++;
		Profile.SaveEmperorLevel(EmperorManager.Instance().current);
		Save();
	
		// turnsLabel2 may not exist in this level, so it is only refreshed when present.
		if (turnsLabel2 != null)
		{
			turnsLabel2.text = Profile.Turns.ToString(); 
		}
		Dictionary<string, string> flurryDictTurns = new Dictionary<string, string> ();
		flurryDictTurns.Add ("Turns", Profile.Turns.ToString ());

		windowVisible = true;

		// windowBG is created first because every later element is parented to it, directly or
		// through nameBanner. All sizes are multiplied by Master.uiScale2 so the window scales
		// with the UI.
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 9);
		windowBG.setSize(windowBG.width * 1.3f * Master.uiScale2, windowBG.height * Master.uiScale2);
		windowBG.positionFromTop(0.16f);

		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
		nameBanner.setSize(nameBanner.width * 1.1f * Master.uiScale2, nameBanner.height * Master.uiScale2);
		// The parent is set before positioning, so the following offset is measured against
		// windowBG rather than the screen; the negative offset lifts the banner above the panel's
		// top edge.
		nameBanner.parentUIObject = windowBG;
		nameBanner.positionFromTop(-0.1f, 0.0f);

		windowHeader = Master.FONT1.addTextInstance("Victory", 0.0f, 0.0f, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		// The header hangs off the banner, not the panel, so it moves with the banner.
		windowHeader.parentUIObject = nameBanner;
		windowHeader.positionFromCenter(0.027f, 0.0f);

		confLabel = Master.FONT2.addTextInstance("You have led a successful Empire!", 0.0f, 0.0f, 0.65f * Master.uiScale2, 5, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		confLabel.parentUIObject = windowBG;
		confLabel.positionFromTop(0.12f);

		// Profile.Turns is written raw as a week count here; WeeksToNaturalLanguage is not used
		// for this text.
		pseudoVictoryLabel = Master.FONT2.addTextInstance("During the course of " + Profile.Turns + " weeks,\nyou, as " + EmperorManager.Instance().Title() + " have made a stand\nto be reckoned with.", 0.0f, 0.0f, 0.65f * Master.uiScale2, 5, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		pseudoVictoryLabel.parentUIObject = windowBG;
		pseudoVictoryLabel.positionFromTop(0.22f);

		vicPointsIcon1 = Master.UI_ATLAS1.addSprite("VPLarge.png", 0, 0, 7);
		vicPointsIcon1.setSize(vicPointsIcon1.width * Master.uiScale2, vicPointsIcon1.height * Master.uiScale2);
		vicPointsIcon1.parentUIObject = windowBG;
		vicPointsIcon1.positionFromTop(0.35f, 0.0f);

		buttonDescription1 = Master.FONT1.addTextInstance("You've collected a total of\n" + Profile.victoryPoints.ToString() + " Victory Points\n and graduated to Level " + EmperorManager.Instance().current.Level + "!", 0.0f, 0.0f, 0.73f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		buttonDescription1.parentUIObject = windowBG;
		buttonDescription1.positionFromTop(0.65f);

		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnOk.addText(Master.FONT2, "Keep Going!", (0.8f * Master.uiScale2), Color.white);
		confBtnOk.setSize(confBtnOk.width * 1.2f * Master.uiScale2, confBtnOk.height * Master.uiScale2);
		confBtnOk.parentUIObject = windowBG;
		// Both buttons share the same vertical offset and sit at +0.25 and -0.25 horizontally, so
		// they appear side by side at the bottom of the panel.
		confBtnOk.positionFromTop(0.924f, 0.25f);
		// Keep Going only closes the window, and the level stays loaded so play continues with the
		// raised level already saved.
		confBtnOk.onTouchUpInside += (a) =>
		{
			goingToMainMenu = false;
			ClosePseudovictoryWindow();
		};

		confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnCancel.addText(Master.FONT2, "Main Menu", (0.8f * Master.uiScale2), Color.white);
		confBtnCancel.setSize(confBtnCancel.width * 1.2f * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
		confBtnCancel.parentUIObject = windowBG;
		confBtnCancel.positionFromTop(0.924f, -0.25f);
		// The window is destroyed before the state change so its UI objects do not outlive the
		// level.
		confBtnCancel.onTouchUpInside += (a) =>
		{
			goingToMainMenu = true;
			ClosePseudovictoryWindow();
			master.ChangeState(Master.State.MainMenuState);
		};

		// wrapMode is a setting on the shared FONT2, so it affects text created with that font
		// after this point.
		Master.FONT2.wrapMode = UITextLineWrapMode.None;
	}

	/// <summary>
	/// Splits Profile.Turns into whole years, using 52.177456 weeks per year, and leftover weeks,
	/// then phrases them. Example: 130 turns gives years 2 and weeks floor(130 - 104.35) = 25; 25
	/// lies in 20..44, so "and a half" is added, and 25 &lt; 27 picks "nearly", giving "nearly 2
	/// and a half glorious years".
	/// </summary>
	private string WeeksToNaturalLanguage()
	{
		int years = Mathf.FloorToInt(Profile.Turns / 52.177456f);
		int weeks = Mathf.FloorToInt(Profile.Turns - years * 52.177456f);
		
		string yearLabel = string.Empty;
		string earlierOrLater = string.Empty;
		string andAHalf = string.Empty;

		// The weeks 20..44 count as half a year. Below 27 the half is not quite reached, so the
		// text says "nearly"; from 27 on it says "over".
		if (weeks > 19 && weeks < 45)
		{
			andAHalf = " and a half";
			earlierOrLater = weeks < 27 ? "nearly " : "over ";
		}
		else
		{
			// Outside the half-year band, 45 or more weeks reads as "nearly" the next year
			// (rounded up below), and 0..19 weeks reads as "over" the current year.
			earlierOrLater = weeks < 45 ? "over " : "nearly ";
		}

		if (years == 0)
		{
			// With zero years, 1 week gives "only 1 intensive Week". The plural "s" is added only
			// for 2 or more, so 0 weeks gives "only 0 intensive Week".
			yearLabel = "only " + weeks.ToString() + " intensive Week" + (weeks > 1 ? "s" : string.Empty);
		}
		else if (years == 1)
		{
			// Exactly one year never uses the nearly/over wording. Example: 100 turns gives weeks
			// 47 and the text "one full year and 47 weeks"; 0 or 1 leftover weeks gives just "one
			// full year".
			yearLabel = "one full year" + (weeks > 1 ? " and " + weeks.ToString() + " weeks" : string.Empty);
		}
		else
		{
			// With 45+ weeks the year count is rounded up. Example: 150 turns gives years 2 and
			// weeks 45, so the text is "nearly 3 glorious years".
			yearLabel = earlierOrLater + (years + (weeks > 44 ? 1: 0)) + andAHalf + " glorious years";
		}
		return yearLabel;
	}

	/// <summary>
	/// Destroys the nine objects made by ShowPseudovictoryWindow, including pseudoVictoryLabel,
	/// which only that window creates. It must only follow that method, since every field is
	/// dereferenced without a check.
	/// </summary>
	private void ClosePseudovictoryWindow()
	{
		windowVisible = false;
		pseudoVictoryLabel.destroy();
		windowBG.destroy();
		nameBanner.destroy();
		windowHeader.destroy();
		confBtnOk.destroy();
		vicPointsIcon1.destroy();
		confBtnCancel.destroy();
		confLabel.destroy();
		buttonDescription1.destroy();
	}

	/// <summary>
	/// Submits the score first and then draws the window into the same shared fields as the victory
	/// window.
	/// </summary>
	private void ShowDefeatedWindow()
	{
		Dictionary<string, string> flurryDict = new Dictionary<string, string> ();
		flurryDict.Add ("victory points", Profile.victoryPoints.ToString ());

		Dictionary<string, string> flurryDictTurns = new Dictionary<string,string> ();
		flurryDictTurns.Add ("Turns", Profile.Turns.ToString ());

		if (Master.AMAZON_STORE_ENABLED)
		{
			// The leaderboard defaults to "highscores" and is replaced when the current emperor is
			// the senator or warchief instance; the comparison is by reference to the manager's
			// own instances.
			string leaderboardId = "highscores";
			if (EmperorManager.Instance().current == EmperorManager.Instance().senator)
			{
				leaderboardId = "Senator";
			}

			if (EmperorManager.Instance().current == EmperorManager.Instance().warchief)
			{
				leaderboardId = "WarChief";
			}

			// The Amazon branch takes priority over Google Play. In each branch the score is sent
			// only when the service is ready or the player is signed in, and victory points are
			// cast to long for both APIs.
			if (AGSClient.IsServiceReady())
			{
				AGSLeaderboardsClient.SubmitScore(leaderboardId, (long) Profile.victoryPoints, 0);
			}
		}
		else if (Master.GOOGLEPLAY_STORE_ENABLED && PlayGameServices.isSignedIn())
		{
			PlayGameServices.submitScore("LEADERBOARD_ID_PLACEHOLDER", (long) Profile.victoryPoints);
		}
		// Both analytics events are logged whichever store is enabled, including when no score was
		// submitted.
		FlurryAndroid.logEvent("victory points", flurryDict);
		FlurryAndroid.logEvent("Turns", flurryDictTurns);

		windowVisible = true;

		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 9);
		windowBG.setSize(windowBG.width * 1.3f * Master.uiScale2, windowBG.height * Master.uiScale2);
		windowBG.positionFromTop(0.16f);

		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
		nameBanner.setSize(nameBanner.width * 1.1f * Master.uiScale2, nameBanner.height * Master.uiScale2);
		nameBanner.parentUIObject = windowBG;
		nameBanner.positionFromTop(-0.1f, 0.0f);

		windowHeader = Master.FONT1.addTextInstance("Defeat", 0.0f, 0.0f, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		windowHeader.parentUIObject = nameBanner;
		windowHeader.positionFromCenter(0.027f, 0.0f);

		confLabel = Master.FONT2.addTextInstance("You have been defeated!\n\nMay your glorious empire be\nremembered forever...", 0.0f, 0.0f, 0.85f * Master.uiScale2, 5, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		confLabel.parentUIObject = windowBG;
		confLabel.positionFromTop(0.12f);

		vicPointsIcon1 = Master.UI_ATLAS1.addSprite("VPLarge.png", 0, 0, 7);
		vicPointsIcon1.setSize(vicPointsIcon1.width * Master.uiScale2, vicPointsIcon1.height * Master.uiScale2);
		vicPointsIcon1.parentUIObject = windowBG;
		vicPointsIcon1.positionFromTop(0.366f, 0.0f);

		buttonDescription1 = Master.FONT1.addTextInstance("You've collected a total of\n" + Profile.victoryPoints.ToString() + " Victory Points\nbefore ultimately being defeated...", 0.0f, 0.0f, 0.73f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		buttonDescription1.parentUIObject = windowBG;
		buttonDescription1.positionFromTop(0.672f);

		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnOk.addText(Master.FONT2, "Play Again", (0.8f * Master.uiScale2), Color.white);
		confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2);
		confBtnOk.parentUIObject = windowBG;
		confBtnOk.positionFromTop(0.924f, 0.25f);
		// Play Again tears down the level with Exit(false), wipes the save, rebuilds the card set
		// from its initial contents and saves it, and only then calls Init, so the new game starts
		// from a clean saved deck.
		confBtnOk.onTouchUpInside += (a) =>
		{
			CloseDefeatedWindow();
			Exit(false);
			Profile.ClearSaveData();
			CardManager.Instance().CleanDeck();
			CardManager.Instance().RemoveAllCards();
			CardManager.Instance().LoadInitialCards();
			CardManager.Instance().SaveCards();
			Init();
		};

		confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnCancel.addText(Master.FONT2, "Main Menu", (0.8f * Master.uiScale2), Color.white);
		confBtnCancel.setSize(confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
		confBtnCancel.parentUIObject = windowBG;
		confBtnCancel.positionFromTop(0.924f, -0.25f);
		// Main Menu also wipes the save, so a defeated game cannot be resumed.
		confBtnCancel.onTouchUpInside += (a) =>
		{
			CloseDefeatedWindow();
			master.ChangeState(Master.State.MainMenuState);
			Profile.ClearSaveData();
		};
	}

	/// <summary>
	/// buttonDescription2 is not created by either window in this file, so it is destroyed only if
	/// something else set it. pseudoVictoryLabel is left alone because the defeat window never
	/// creates it.
	/// </summary>
	private void CloseDefeatedWindow()
	{
		windowVisible = false;
		windowBG.destroy();
		nameBanner.destroy();
		windowHeader.destroy();
		confBtnOk.destroy();
		vicPointsIcon1.destroy();
		confBtnCancel.destroy();
		confLabel.destroy();
		buttonDescription1.destroy();
		if (buttonDescription2 != null)
		{
			buttonDescription2.destroy();
		}
	}

	/// <summary>
	/// The player has lost once no player cities remain; an empty list is the only losing condition
	/// checked here.
	/// </summary>
	private bool CheckGameOver()
	{
		return (playerCities.Count == 0);
	}

	/// <summary>
	/// Must be run with StartCoroutine. The camera is blocked for the given seconds of scaled time,
	/// then re-enabled unconditionally.
	/// </summary>
	private IEnumerator DisableCameraForSeconds(float seconds)
	{
		cameraDisabled = true;
		yield return new WaitForSeconds(seconds);
		cameraDisabled = false;
	}

	/// <summary>
	/// The local flag stays false, so every city bar and the monster nest bar receive
	/// SetExternalShowing(true).
	/// </summary>
	private void ShowCorrectCityBarVisibility()
	{
		bool cityBarIsShown = false;
		foreach (CityBar city in cityBars)
		{
			city.SetExternalShowing(!cityBarIsShown);
		}
		monsterNestBar.SetExternalShowing(!cityBarIsShown);
	}

	/// <summary>
	/// Pans to the city, records the new upgrade by casting upgradeTier to City_Upgrade, and waits
	/// 0.5 s before the sound and the benefits. The final 0.9 s wait lets a caller that yields on
	/// this coroutine hold until the effect has played.
	/// </summary>
	private IEnumerator CityUpgradeBehaviour(int cityThatNeedsAnUpgrade, int upgradeTier)
	{
		MoveCameraToTarget(cameraTargetPositionBeforeEndTurn, playerCities[cityThatNeedsAnUpgrade].transform.position);
		playerCities[cityThatNeedsAnUpgrade].upgrades.Add((TuningParameters.City_Upgrade) upgradeTier);
		yield return new WaitForSeconds(0.5f);

		SoundManager.Instance().PlayDelayedSoundClip("City Upgrade", false, 0.0f);
		playerCities[cityThatNeedsAnUpgrade].SetUpgrade(false);

		// The last list entry is the upgrade added above, so the benefits always match the tier
		// just recorded.
		TuningParameters.City_Upgrade upgradeToApply = playerCities[cityThatNeedsAnUpgrade].upgrades[playerCities[cityThatNeedsAnUpgrade].upgrades.Count-1];
		GiveBenefitsForUpgrade(upgradeToApply, playerCities[cityThatNeedsAnUpgrade]);

		yield return new WaitForSeconds(0.9f);
	}

	/// <summary>
	/// The camera pan gets 0.75 s to play before the sound plays and the nest is created.
	/// </summary>
	private IEnumerator MonsterNestCreationEffect(Tile tile)
	{
		MoveCameraToTarget(cameraTargetPositionBeforeEndTurn, tile.transform.position);
		yield return new WaitForSeconds(0.75f);

		SoundManager.Instance().PlaySoundClip("Monster Nest Appear Improved", false);
		CreateMonsterNest(tile, string.Empty);
	}

	/// <summary>
	/// Picks random tiles from tileCoordinates and converts them to resource tiles, removing each
	/// pick so no tile is used twice; the caller's list is changed. Twelve tiles are used in all (3
	/// + 3 plains, 2 + 1 forest, 2 mountains, 1 gems), so the list needs at least 12 entries or
	/// indexing will throw. Vector x and y are truncated to map array indices.
	/// </summary>
	private void AssignStartResources(List<Vector3> tileCoordinates)
	{
		int x = 0;
		// Outside the tutorial the first plains group gets 50 remaining turns; in the tutorial it
		// gets 9, so those tiles run out quickly.
		if (Tutorial.state == Tutorial.State.NONE)
		{
			do
			{
				int randomIndex = Random.Range(0, tileCoordinates.Count);
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 50;
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Plains, mapTiles);
				++x;

				tileCoordinates.RemoveAt(randomIndex);
			}
			while (x < 3);
			
			// x is reset after every group because the groups share one counter. Each do-while
			// runs its body at least once, so every group places at least one tile.
			x = 0;
		}
		else
		{
			do
			{
				int randomIndex = Random.Range(0, tileCoordinates.Count);
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 9;
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Plains, mapTiles);
				++x;
				
				tileCoordinates.RemoveAt(randomIndex);
			}
			while (x < 3);
			
			x = 0;
		}

		// The second plains group gets 54 turns normally and 11 in the tutorial.
		if (Tutorial.state == Tutorial.State.NONE)
		{
			do
			{
				int randomIndex = Random.Range(0, tileCoordinates.Count);
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 54;
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Plains, mapTiles);
				++x;
				
				tileCoordinates.RemoveAt(randomIndex);
			}
			while (x < 3);
			
			x = 0;
		}
		else
		{
			do
			{
				int randomIndex = Random.Range(0, tileCoordinates.Count);
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 11;
				mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Plains, mapTiles);
				++x;
				
				tileCoordinates.RemoveAt(randomIndex);
			}
			while (x < 3);
			
			x = 0;
		}

		// The forest, mountain and gem groups use the same turn values with or without the
		// tutorial.
		do
		{
			int randomIndex = Random.Range(0, tileCoordinates.Count);
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 10;
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Forest, mapTiles);
			++x;
			
			tileCoordinates.RemoveAt(randomIndex);
		}
		while (x < 2);
		
		x = 0;
		
		do
		{
			int randomIndex = Random.Range(0, tileCoordinates.Count);
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 9;
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Forest, mapTiles);
			++x;
			
			tileCoordinates.RemoveAt(randomIndex);
		}
		while (x < 1);
		
		x = 0;
		
		do
		{
			int randomIndex = Random.Range(0, tileCoordinates.Count);
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 31;
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Mountains, mapTiles);
			++x;
			
			tileCoordinates.RemoveAt(randomIndex);
		}
		while (x < 2);
		
		x = 0;
		
		do
		{
			int randomIndex = Random.Range(0, tileCoordinates.Count);
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].remainingTurns = 3;
			mapTiles[(int)tileCoordinates[randomIndex].x, (int)tileCoordinates[randomIndex].y].ChangeToType(TuningParameters.Type.Gems, mapTiles);
			++x;
			
			tileCoordinates.RemoveAt(randomIndex);
		}
		while (x < 1);
	}

	/// <summary>
	/// Does nothing unless the tutorial reports a closed message, and that check also resets the
	/// flag, so each closed message advances at most one step. States not listed below are left
	/// unchanged here.
	/// </summary>
	private void TutorialBehaviour()
	{
		if (Tutorial.CheckForMessageCLosedAndReset ())
		{
			if (Tutorial.state == Tutorial.State.STEP_1)
			{
				ChangeTutorialState(Tutorial.State.STEP_1b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_1b)
			{
				ChangeTutorialState(Tutorial.State.STEP_1c);
			}
			else if (Tutorial.state == Tutorial.State.STEP_1c)
			{
				ChangeTutorialState(Tutorial.State.STEP_1d);
			}
			else if (Tutorial.state == Tutorial.State.STEP_1d)
			{
				// STEP_1d does not change state; it shows a hint and waits for the player to
				// advance a week.
				string firstHint = "Tap the Next Week button\nto advance a week";
				Tutorial.ShowHint(firstHint, 0.0f);
			}
			else if (Tutorial.state == Tutorial.State.STEP_2)
			{
				ChangeTutorialState(Tutorial.State.STEP_2a);
			}
			else if (Tutorial.state == Tutorial.State.STEP_2a)
			{
				ChangeTutorialState(Tutorial.State.STEP_2b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_2b)
			{
				ChangeTutorialState(Tutorial.State.STEP_2c);
			}
			else if (Tutorial.state == Tutorial.State.STEP_2c)
			{
				ChangeTutorialState(Tutorial.State.STEP_2d);
			}
			else if (Tutorial.state == Tutorial.State.STEP_2d)
			{
				ChangeTutorialState(Tutorial.State.STEP_2e);
			}
			else if (Tutorial.state == Tutorial.State.STEP_3)
			{
				Tutorial.HideArrow();
				Tutorial.ShowHint("Advance a week so\nyour city upgrades!", 0.0f);
				
				// Centres the camera on the first player city, which therefore must exist at this
				// step.
				Scene.SetFocusedTile(mapTiles[(int)playerCities[0].cityArrayCoordinates.x, (int)playerCities[0].cityArrayCoordinates.y]);
			}
			else if (Tutorial.state == Tutorial.State.STEP_4)
			{
				Tutorial.HideArrow();
				
				ChangeTutorialState(Tutorial.State.STEP_4b);
				
				Tutorial.ShowMessage("With Desolation so near, we must\norganise a stalwart defense.\n\nLet's use the city's upgrade to build an important\nexpansion building: the Training Grounds.\nTake a look at the city upgrade window...");
			}
			else if (Tutorial.state == Tutorial.State.STEP_4b)
			{
				cityBars[0].Show(true);
				ShowCityUpgradeWindow();
				
				Tutorial.ShowHint("Select Expansions.", 0.0f);
			}
			else if (Tutorial.state == Tutorial.State.STEP_5)
			{
				ChangeTutorialState(Tutorial.State.STEP_5b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_5b)
			{
				Tutorial.ShowHint("Advance a week", 0.0f);
				// Records the turn on which this step's hint was shown.
				turnTutorialStep5Ended = Profile.Turns;
			}
			else if (Tutorial.state == Tutorial.State.STEP_6)
			{
				// Unity's screen coordinates start at the bottom left, so y is flipped to count
				// from the top before the arrow is placed over the first monster nest.
				Vector2 arrowPoint = (Vector2)UnityEngine.Camera.main.WorldToScreenPoint(monsterNests[0].transform.position);
				arrowPoint.y = UnityEngine.Screen.height - arrowPoint.y;
				float arrowAngle = 90;
				// The arrow is turned to 270 degrees only when the camera aspect is exactly 1.0;
				// every other aspect uses 90.
				if (UnityEngine.Camera.main.aspect == 1.0f)
				{
					arrowAngle = 270;
				}
				
				string message = "Tap the monster nest and\nlaunch your first attack";
				Tutorial.ShowHint(message, 0.0f);
				Tutorial.ShowArrow(arrowPoint, arrowAngle);
				// The camera is locked so the nest stays under the arrow while the player taps it.
				cameraDisabled = true;
			}
			else if (Tutorial.state == Tutorial.State.STEP_7)
			{
				ChangeTutorialState(Tutorial.State.STEP_7b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_7b)
			{
				ChangeTutorialState(Tutorial.State.STEP_8);
			}
			else if (Tutorial.state == Tutorial.State.STEP_9)
			{
				cityBars[0].Show(true);
				ShowCityUpgradeWindow();
				
				Tutorial.ShowHint("Train a settler", 0.0f);
			}
			else if (Tutorial.state == Tutorial.State.STEP_10)
			{
				ChangeTutorialState(Tutorial.State.STEP_10b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_10b)
			{
				ChangeTutorialState(Tutorial.State.STEP_11);
				
				// Sets remainingTurns to 0 on the tile one column left of the first city.
				mapTiles[(int)playerCities[0].cityArrayCoordinates.x - 1, (int)playerCities[0].cityArrayCoordinates.y].remainingTurns = 0;
			}
			else if (Tutorial.state == Tutorial.State.STEP_21)
			{
				ChangeTutorialState(Tutorial.State.STEP_21b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_21b)
			{
				cameraDisabled = false;
				// STEP_21b advances only once material reaches the mine cost. Otherwise the hint
				// is shown and the state stays STEP_21b, so the check runs again after the next
				// closed message.
				if (Profile.material >= TuningParameters.MineStructureType.Cost)
				{
					ChangeTutorialState(Tutorial.State.STEP_22);
				}
				else
				{
					Tutorial.ShowHint("Advance weeks until you have\nat least " + TuningParameters.MineStructureType.Cost + " material", 0.075f);
				}
			}
			else if (Tutorial.state == Tutorial.State.STEP_23)
			{
				Tutorial.ShowHint("Open the deck window", 0.0f);
				// The arrow's x is the horizontal centre of deckBtn, and its y is the negated
				// vertical centre of the button.
				Tutorial.ShowArrow(new Vector2(deckBtn.position.x + (deckBtn.width / 2), -(deckBtn.position.y - (deckBtn.height / 2))), 90.0f);
				cameraDisabled = true;
				// The deck window is opened up only for this step and switched off again at
				// STEP_25.
				deckWindowEnabled = true;
			}
			else if (Tutorial.state == Tutorial.State.STEP_25)
			{
				deckWindowEnabled = false;
				ChangeTutorialState(Tutorial.State.STEP_25b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_25b)
			{
				ChangeTutorialState(Tutorial.State.STEP_25c);
			}
			else if (Tutorial.state == Tutorial.State.STEP_25c)
			{
				ChangeTutorialState(Tutorial.State.STEP_25d);
			}
			else if (Tutorial.state == Tutorial.State.STEP_25d)
			{
				ChangeTutorialState(Tutorial.State.STEP_26);
			}
			else if (Tutorial.state == Tutorial.State.STEP_26)
			{
				ChangeTutorialState(Tutorial.State.STEP_27);
			}
			else if (Tutorial.state == Tutorial.State.STEP_27)
			{
				ChangeTutorialState(Tutorial.State.STEP_27b);
			}
			else if (Tutorial.state == Tutorial.State.STEP_27b)
			{
				ChangeTutorialState(Tutorial.State.STEP_27c);
			}
			else if (Tutorial.state == Tutorial.State.STEP_27c)
			{
				// The instant focus moves the camera before WorldToScreenPoint runs below, so the
				// arrow lands on the city's final screen position instead of a point along the
				// pan.
				Scene.SetFocusedTileInstantly(mapTiles[(int)playerCities[0].cityArrayCoordinates.x, (int)playerCities[0].cityArrayCoordinates.y]);
				cameraDisabled = true;
				
				string message = "Tap on the city\nthen tap View City";
				Tutorial.ShowHint(message, 0.075f);
				Vector2 arrowPoint = (Vector2)UnityEngine.Camera.main.WorldToScreenPoint(playerCities[0].transform.position);
				arrowPoint.y = UnityEngine.Screen.height - arrowPoint.y;
				Tutorial.ShowArrow(arrowPoint, 270.0f);
			}
			else if (Tutorial.state == Tutorial.State.STEP_29)
			{
				// Hides every tutorial element instantly, then sets the state to NONE before
				// clearing the save and leaving. Later games then use the non-tutorial paths, such
				// as the longer resource turns in AssignStartResources.
				Tutorial.SetHiddenMessage(true);
				Tutorial.PauseDialogue();
				Tutorial.SetArrowHidden(true);
				Tutorial.CloseHintInstant();
				Tutorial.HideArrowInstant();
				
				Tutorial.state = Tutorial.State.NONE;
				Profile.ClearSaveData();
				master.ChangeState(Master.State.MainMenuState);
			}
		}
	}
}
