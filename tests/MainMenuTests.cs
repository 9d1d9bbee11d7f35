/*
 * Plays the main menu and the screens it leads to in a separate game process. Each test starts
 * from Menu, on a fresh data folder or on one that SavedGame fills with a save, then presses
 * buttons by their image or label text and checks the screen lines. Most tests end by requiring
 * Quit to return exit code 0. Several then read the save file back to see what the game kept,
 * wrote or wiped.
 */
using System;
using System.Linq;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void MenuShowsItsButtonsOverTheGeneratedMap()
	{
		using var game = Menu();
		foreach (string button in new[] { "NewGameBtn.png", "PlayTutBtn.png", "OptionsBtn.png", "HelpBtn.png", "AchiBtn2.png", "LeaderBBtn.png" })
			Assert.True(game.Shows(button), button);
		// A fresh data folder holds no save, so Continue is not offered.
		Assert.False(game.Shows("ContinueBtn.png"));
		Assert.True(game.Shows("\"v1.0\""));
		Assert.True(game.Shows("world tile Plains"));
		// The city's whole line includes its screen position, so the exact line not coming back
		// after 60 more frames shows the map behind the menu does not stay still.
		string city = game.Screen.First(l => l.StartsWith("world city"));
		game.Do("frames 60");
		Assert.DoesNotContain(city, game.Screen);
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void NewGameAsksAboutTheTutorialThenStartsWithTheChosenEmperor()
	{
		using var game = Menu();
		game.Press("NewGameBtn.png");
		Assert.True(game.Shows("We strongly recommend"));
		game.Press("\"Yes\"");
		Assert.True(game.Shows("\"the War Chief\""));
		Assert.True(game.Shows("level 1 - goal: 80 points"));
		// Dragging left from x 600 to 200 along the emperor row brings up the Wizard. A tap in the
		// middle at 360 leaves it chosen, and a tap at 50 goes back to the War Chief.
		game.Do("drag 600 486 200 486", "frames 60");
		Assert.True(game.Shows("\"the Wizard\""));
		game.Do("tap 360 486", "frames 60");
		Assert.True(game.Shows("\"the Wizard\""));
		game.Do("tap 50 486", "frames 60");
		Assert.True(game.Shows("\"the War Chief\""));
		game.Do("tap 670 486", "frames 60");
		game.Press("Choose Emperor", 90);
		Assert.True(game.Shows("Name your starting city:"));
		// A normal new game starts with 19 here, which the save's Cards entry confirms below as 19
		// parts when split on '|'.
		Assert.True(game.Shows("text \"19\""));
		game.Press("\"Start\"", 90);
		Assert.True(game.Shows("EmperorIcon1.png"));
		Assert.Equal(0, game.Quit());
		var save = GameProcess.ReadSave(game.DataPath);
		Assert.Equal("Johan", save["emperor"]);
		Assert.Equal(19, save["Cards"].Split('|').Length);
	}

	[Fact]
	public void EmperorSelectionBackReturnsToTheMenuAndTheTutorialIsAskedOnce()
	{
		using var game = Menu();
		game.Press("NewGameBtn.png");
		game.Press("\"Yes\"");
		// On the emperor screen, Escape must not open the quit question that it opens on the menu.
		game.Do("key Escape", "frames 10");
		Assert.False(game.Shows("quit the game"));
		game.Press("\"Back\"", 60);
		game.Press("NewGameBtn.png");
		// Once the tutorial question has been answered, a second New Game goes straight to emperor
		// selection.
		Assert.False(game.Shows("We strongly recommend"));
		Assert.True(game.Shows("Choose Emperor"));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void NewGameOverASaveAsksBeforeDeletingIt()
	{
		// Turns stands for the saved game here, and after Yes it must be gone from the file.
		using var game = Menu(SavedGame("saveVersion", "4", "Turns", "3"));
		game.Press("NewGameBtn.png");
		Assert.True(game.Shows("delete your previous save"));
		game.Press("\"Cancel\"");
		game.Press("NewGameBtn.png");
		game.Press("\"Yes\"");
		Assert.True(game.Shows("Choose Emperor"));
		Assert.False(GameProcess.ReadSave(game.DataPath).ContainsKey("Turns"));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void PlayTutorialStartsTheWorldMapAtTheFirstStep()
	{
		using var game = Menu();
		game.Press("PlayTutBtn.png", 90);
		Assert.True(game.Shows("Name your starting city:"));
		// The tutorial shows 4 where a normal new game shows 19.
		Assert.True(game.Shows("text \"4\""));
		Assert.Equal(0, game.Quit());
		Assert.Equal("0", GameProcess.ReadSave(game.DataPath)["tutorialState"]);
	}

	[Fact]
	public void TutorialOverASaveOrFromTheNewGameQuestionAsksFirst()
	{
		// The first block is asked because a save exists. The second is asked on a fresh folder,
		// through the New Game question's Play Tutorial answer.
		using (var game = Menu(SavedGame("saveVersion", "4", "Turns", "3"))) {
			game.Press("PlayTutBtn.png");
			Assert.True(game.Shows("with the tutorial?"));
			game.Press("\"Cancel\"");
			// Cancel leaves the save in place, so Continue is still on the menu.
			Assert.True(game.Shows("ContinueBtn.png"));
			game.Press("PlayTutBtn.png");
			game.Press("\"Yes\"", 90);
			Assert.True(game.Shows("text \"4\""));
			Assert.Equal(0, game.Quit());
		}
		using (var game = Menu()) {
			game.Press("NewGameBtn.png");
			game.Press("\"Play Tutorial\"", 90);
			Assert.True(game.Shows("text \"4\""));
			Assert.Equal(0, game.Quit());
		}
	}

	[Fact]
	public void ContinueIsHiddenAndTheSaveWipedForAnotherVersionOrAnUnfinishedTutorial()
	{
		// These are two saves that must not be continued: an older saveVersion 3, and a version 4
		// save still holding tutorialState 3. Both get the same extra keys, so the test can tell
		// what is wiped (Turns) from what is kept (MusicOn, tutorialPlayed).
		foreach (string[] saved in new[] { new[] { "saveVersion", "3" }, new[] { "saveVersion", "4", "tutorialState", "3" } }) {
			using var game = Menu(SavedGame(saved.Concat(new[] { "Turns", "5", "MusicOn", "False", "tutorialPlayed", "True" }).ToArray()));
			Assert.False(game.Shows("ContinueBtn.png"));
			Assert.Equal(0, game.Quit());
			var save = GameProcess.ReadSave(game.DataPath);
			Assert.False(save.ContainsKey("Turns"));
			// saveVersion is written back as 4 even when the save held 3.
			Assert.Equal("4", save["saveVersion"]);
			Assert.Equal(("False", "True"), (save["MusicOn"], save["tutorialPlayed"]));
		}
	}

	[Fact]
	public void OptionsToggleSoundMusicAndQualityAndBackSavesThemForTheNextRun()
	{
		using var game = Menu();
		game.Press("OptionsBtn.png");
		Assert.True(game.Shows("\"High\""));
		game.Press("Soundbutton.png", 5);
		game.Press("MusicButton.png", 5);
		Assert.True(game.Shows("\"Sound OFF\"") && game.Shows("\"Music OFF\""));
		Assert.Equal(2, game.Screen.Count(l => l.Contains("SoundOff.png")));
		// Quality cycles High, Low, Medium. Two taps starting from High land on Medium, the value
		// the next run must show.
		game.Tap("\"High\"", 5);
		game.Tap("\"Low\"", 5);
		Assert.True(game.Shows("\"Medium\""));
		game.Press("\"Credits\"", 5);
		Assert.True(game.Shows("Producer"));
		// The credits panel hides the toggles, and Close brings both SoundOff images back.
		Assert.False(game.Shows("SoundOff.png"));
		game.Press("\"Close\"", 5);
		Assert.Equal(2, game.Screen.Count(l => l.Contains("SoundOff.png")));
		game.Press("\"Back\"", 5);
		// Escape closes the window without saving.
		game.Press("OptionsBtn.png");
		// Sound is turned back on here and the window is left by Escape, so the save must still
		// read False from the Back above.
		game.Press("Soundbutton.png", 5);
		game.Do("key Escape", "frames 5");
		Assert.True(game.Shows("NewGameBtn.png"));
		Assert.False(game.Shows("quit the game"));
		Assert.Equal(0, game.Quit());
		Assert.Equal("False", GameProcess.ReadSave(game.DataPath)["SoundOn"]);
		// A second process on the same data folder must show the settings saved by Back.
		using var next = Menu(game.DataPath);
		next.Press("OptionsBtn.png");
		Assert.True(next.Shows("\"Sound OFF\"") && next.Shows("\"Music OFF\"") && next.Shows("\"Medium\""));
		Assert.Equal(0, next.Quit());
	}

	[Fact]
	public void QualityChangesOnlyFromTheMainMenu()
	{
		using var game = Menu();
		game.Press("NewGameBtn.png");
		game.Press("\"Yes\"");
		game.Press("Choose Emperor", 90);
		game.Press("\"Start\"", 120);
		game.Press("panelBG.png");
		game.Press("\"Options\"");
		Assert.True(game.Shows("Return to the main menu first"));
		Assert.False(game.Shows("\"High\""));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void HelpPagesWrapAndLinkToTheirSections()
	{
		using var game = Menu();
		game.Press("HelpBtn.png");
		Assert.True(game.Shows("1/30:\\nEmpire Help"));
		Assert.False(game.Shows("Page 1"));
		foreach (var (link, page) in new[] { ("Cities and buildings", "13/30:"), ("Army and units", "20/30:"), ("Combat and cards", "25/30:") }) {
			game.Press(link, 3);
			Assert.True(game.Shows(page) && !game.Shows("Cities and buildings"), link);
			game.Press("Page 1", 3);
			Assert.True(game.Shows("1/30:"));
		}
		// Arrow2 on page 1 wraps round to page 30. The loop's first Arrow1 then wraps from 30 to 1
		// and steps up to 30. The opening quote in the expected text keeps 1/30: from matching
		// 11/30: or 21/30:.
		game.Press("Arrow2.png", 3);
		Assert.True(game.Shows("30/30:"));
		for (int page = 1; page <= 30; page++) {
			game.Press("Arrow1.png", 1);
			Assert.True(game.Shows($"text \"{page}/30:"), "page " + page);
		}
		game.Press("\"Close\"", 5);
		Assert.True(game.Shows("NewGameBtn.png") && !game.Shows("/30:"));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void AchievementsAndLeaderboardsSignInFirstAndSocialButtonsOpenTheWebView()
	{
		using var game = Menu(SavedGame("saveVersion", "4", "timesAppStarted", "1"));
		// With timesAppStarted set to 1, nothing is logged about signing in until Achievements is
		// pressed. That first press only signs in, and the second shows the achievements.
		Assert.DoesNotContain("authenticate", game.Log);
		game.Press("AchiBtn2.png");
		Assert.True(game.Logged("PlayGameServices.authenticate()"));
		Assert.DoesNotContain("showAchievements", game.Log);
		game.Press("AchiBtn2.png");
		Assert.True(game.Logged("PlayGameServices.showAchievements()"));
		game.Press("LeaderBBtn.png");
		Assert.True(game.Logged("PlayGameServices.showLeaderboard("));
		game.Press("FBBtn.png");
		Assert.True(game.Logged("EtceteraAndroid.showWebView(\"https://www.facebook.com/"));
		game.Press("TwitBtn.png");
		Assert.True(game.Logged("EtceteraAndroid.showWebView(\"https://twitter.com/"));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void EscapeAsksBeforeQuitting()
	{
		using var game = Menu();
		game.Do("key Escape");
		Assert.True(game.Shows("quit the game?") && !game.Shows("NewGameBtn.png"));
		game.Press("\"Cancel\"");
		Assert.True(!game.Shows("quit the game?") && game.Shows("NewGameBtn.png"));
		game.Do("key Escape");
		// Centre is read from the screen with the quit question before Ended sends the tap. Ended
		// gives the exit code if the process ends by itself within 30 seconds, otherwise null.
		Assert.Equal(0, game.Ended("tap " + game.Centre("\"Yes\""), "frames 30"));
	}

	/// <summary>
	/// Starts a game on the given data folder, or on a new empty one for null, and lets 90 frames
	/// pass so the menu is up before the first Press.
	/// </summary>
	static GameProcess Menu(string data = null)
	{
		var game = new GameProcess(data);
		game.Do("frames 90");
		return game;
	}

	/// <summary>
	/// Pairs are given flat as key, value, key, value. LastDateTime is added as the current time in
	/// the current culture's format. A repeated key makes ToDictionary throw.
	/// </summary>
	static string SavedGame(params string[] pairs)
	{
		string data = GameProcess.NewDataPath();
		pairs = pairs.Concat(new[] { "LastDateTime", DateTime.Now.ToString() }).ToArray();
		GameProcess.WriteSave(data, Enumerable.Range(0, pairs.Length / 2).ToDictionary(i => pairs[2 * i], i => pairs[2 * i + 1]));
		return data;
	}
}
