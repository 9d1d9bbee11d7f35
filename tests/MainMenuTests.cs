using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void MenuShowsItsButtonsOverTheGeneratedMap()
	{
		using var game = Menu();
		foreach (string button in new[] { "NewGameBtn.png", "PlayTutBtn.png", "OptionsBtn.png", "HelpBtn.png", "AchiBtn2.png", "LeaderBBtn.png" })
			Assert.True(game.Shows(button), button);
		Assert.False(game.Shows("ContinueBtn.png"));
		Assert.True(game.Shows("\"v1.0\""));
		Assert.True(game.Shows("world tile Plains"));
		string city = game.Screen.First(l => l.StartsWith("world city"));
		game.Do("frames 60");
		Assert.DoesNotContain(city, game.Screen);
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void NewGameAsksAboutTheTutorialThenStartsWithTheChosenEmperor()
	{
		using var game = Menu();
		Press(game, "NewGameBtn.png");
		Assert.True(game.Shows("We strongly recommend"));
		Press(game, "\"Yes\"");
		Assert.True(game.Shows("\"the War Chief\""));
		Assert.True(game.Shows("level 1 - goal: 80 points"));
		game.Do("drag 600 486 200 486", "frames 60");
		Assert.True(game.Shows("\"the Wizard\""));
		game.Do("tap 360 486", "frames 60");
		Assert.True(game.Shows("\"the Wizard\""));
		game.Do("tap 50 486", "frames 60");
		Assert.True(game.Shows("\"the War Chief\""));
		game.Do("tap 670 486", "frames 60");
		Press(game, "Choose Emperor", 90);
		Assert.True(game.Shows("Name your starting city:"));
		Assert.True(game.Shows("text \"19\""));
		Press(game, "\"Start\"", 90);
		Assert.True(game.Shows("EmperorIcon1.png"));
		Assert.Equal(0, game.Quit());
		var save = ReadSave(game.DataPath);
		Assert.Equal("Johan", save["emperor"]);
		Assert.Equal(19, save["Cards"].Split('|').Length);
	}

	[Fact]
	public void EmperorSelectionBackReturnsToTheMenuAndTheTutorialIsAskedOnce()
	{
		using var game = Menu();
		Press(game, "NewGameBtn.png");
		Press(game, "\"Yes\"");
		game.Do("key Escape", "frames 10");
		Assert.False(game.Shows("quit the game"));
		Press(game, "\"Back\"", 60);
		Press(game, "NewGameBtn.png");
		Assert.False(game.Shows("We strongly recommend"));
		Assert.True(game.Shows("Choose Emperor"));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void ContinueResumesTheSavedWorldMap()
	{
		string city;
		using (var first = Menu()) {
			Press(first, "NewGameBtn.png");
			Press(first, "\"Yes\"");
			Press(first, "Choose Emperor", 90);
			Press(first, "\"Start\"", 120);
			city = first.Screen.First(l => l.StartsWith("world city ")).Split(" at (")[0];
			Assert.Equal(0, first.Quit());
			using var game = Menu(first.DataPath);
			Press(game, "ContinueBtn.png", 90);
			Assert.True(game.Shows("Next Week"));
			Assert.True(game.Shows(city + " at ("), city);
			Assert.Equal(0, game.Quit());
		}
	}

	[Fact]
	public void NewGameOverASaveAsksBeforeDeletingIt()
	{
		using var game = Menu(SavedGame("saveVersion", "4", "Turns", "3"));
		Press(game, "NewGameBtn.png");
		Assert.True(game.Shows("delete your previous save"));
		Press(game, "\"Cancel\"");
		Press(game, "NewGameBtn.png");
		Press(game, "\"Yes\"");
		Assert.True(game.Shows("Choose Emperor"));
		Assert.False(ReadSave(game.DataPath).ContainsKey("Turns"));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void PlayTutorialStartsTheWorldMapAtTheFirstStep()
	{
		using var game = Menu();
		Press(game, "PlayTutBtn.png", 90);
		Assert.True(game.Shows("Name your starting city:"));
		Assert.True(game.Shows("text \"4\""));
		Assert.Equal(0, game.Quit());
		Assert.Equal("0", ReadSave(game.DataPath)["tutorialState"]);
	}

	[Fact]
	public void TutorialOverASaveOrFromTheNewGameQuestionAsksFirst()
	{
		using (var game = Menu(SavedGame("saveVersion", "4", "Turns", "3"))) {
			Press(game, "PlayTutBtn.png");
			Assert.True(game.Shows("with the tutorial?"));
			Press(game, "\"Cancel\"");
			Assert.True(game.Shows("ContinueBtn.png"));
			Press(game, "PlayTutBtn.png");
			Press(game, "\"Yes\"", 90);
			Assert.True(game.Shows("text \"4\""));
			Assert.Equal(0, game.Quit());
		}
		using (var game = Menu()) {
			Press(game, "NewGameBtn.png");
			Press(game, "\"Play Tutorial\"", 90);
			Assert.True(game.Shows("text \"4\""));
			Assert.Equal(0, game.Quit());
		}
	}

	[Fact]
	public void ContinueIsHiddenAndTheSaveWipedForAnotherVersionOrAnUnfinishedTutorial()
	{
		foreach (string[] saved in new[] { new[] { "saveVersion", "3" }, new[] { "saveVersion", "4", "tutorialState", "3" } }) {
			using var game = Menu(SavedGame(saved.Concat(new[] { "Turns", "5", "MusicOn", "False" }).ToArray()));
			Assert.False(game.Shows("ContinueBtn.png"));
			Assert.Equal(0, game.Quit());
			var save = ReadSave(game.DataPath);
			Assert.False(save.ContainsKey("Turns"));
			Assert.Equal("4", save["saveVersion"]);
			Assert.Equal("False", save["MusicOn"]);
		}
	}

	[Fact]
	public void OptionsToggleSoundMusicAndQualityAndBackSavesThemForTheNextRun()
	{
		using var game = Menu();
		Press(game, "OptionsBtn.png");
		Assert.True(game.Shows("\"High\""));
		Press(game, "Soundbutton.png", 5);
		Press(game, "MusicButton.png", 5);
		Assert.True(game.Shows("\"Sound OFF\"") && game.Shows("\"Music OFF\""));
		Assert.Equal(2, game.Screen.Count(l => l.Contains("SoundOff.png")));
		game.Tap("\"High\"", 5);
		game.Tap("\"Low\"", 5);
		Assert.True(game.Shows("\"Medium\""));
		Press(game, "\"Credits\"", 5);
		Assert.True(game.Shows("Producer"));
		Assert.False(game.Shows("SoundOff.png"));
		Press(game, "\"Close\"", 5);
		Assert.Equal(2, game.Screen.Count(l => l.Contains("SoundOff.png")));
		Press(game, "\"Back\"", 5);
		// Escape closes the window without saving.
		Press(game, "OptionsBtn.png");
		Press(game, "Soundbutton.png", 5);
		game.Do("key Escape", "frames 5");
		Assert.True(game.Shows("NewGameBtn.png"));
		Assert.False(game.Shows("quit the game"));
		Assert.Equal(0, game.Quit());
		Assert.Equal("False", ReadSave(game.DataPath)["SoundOn"]);
		using var next = Menu(game.DataPath);
		Press(next, "OptionsBtn.png");
		Assert.True(next.Shows("\"Sound OFF\"") && next.Shows("\"Music OFF\"") && next.Shows("\"Medium\""));
		Assert.Equal(0, next.Quit());
	}

	[Fact]
	public void QualityChangesOnlyFromTheMainMenu()
	{
		using var game = Menu();
		Press(game, "NewGameBtn.png");
		Press(game, "\"Yes\"");
		Press(game, "Choose Emperor", 90);
		Press(game, "\"Start\"", 120);
		Press(game, "panelBG.png");
		Press(game, "\"Options\"");
		Assert.True(game.Shows("Return to the main menu first"));
		Assert.False(game.Shows("\"High\""));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void HelpPagesWrapAndLinkToTheirSections()
	{
		using var game = Menu();
		Press(game, "HelpBtn.png");
		Assert.True(game.Shows("1/30:\\nEmpire Help"));
		Assert.False(game.Shows("Page 1"));
		Press(game, "Arrow2.png", 3);
		Assert.True(game.Shows("30/30:"));
		Press(game, "Arrow1.png", 3);
		Assert.True(game.Shows("1/30:"));
		foreach (var (link, page) in new[] { ("Cities and buildings", "13/30:"), ("Army and units", "20/30:"), ("Combat and cards", "25/30:") }) {
			Press(game, link, 3);
			Assert.True(game.Shows(page) && !game.Shows("Cities and buildings"), link);
			Press(game, "Page 1", 3);
			Assert.True(game.Shows("1/30:"));
		}
		for (int page = 2; page <= 31; page++) {
			Press(game, "Arrow1.png", 1);
			Assert.True(game.Shows($"text \"{(page - 1) % 30 + 1}/30:"), "page " + page);
		}
		Press(game, "\"Close\"", 5);
		Assert.True(game.Shows("NewGameBtn.png") && !game.Shows("/30:"));
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void AchievementsAndLeaderboardsSignInFirstAndSocialButtonsOpenTheWebView()
	{
		using var game = Menu(SavedGame("saveVersion", "4", "timesAppStarted", "1"));
		Assert.DoesNotContain("authenticate", game.Log);
		Press(game, "AchiBtn2.png");
		Assert.Contains("PlayGameServices.authenticate()", game.Log);
		Assert.DoesNotContain("showAchievements", game.Log);
		Press(game, "AchiBtn2.png");
		Assert.Contains("PlayGameServices.showAchievements()", game.Log);
		Press(game, "LeaderBBtn.png");
		Assert.Contains("PlayGameServices.showLeaderboard(", game.Log);
		Press(game, "FBBtn.png");
		Assert.Contains("EtceteraAndroid.showWebView(\"https://www.facebook.com/", game.Log);
		Press(game, "TwitBtn.png");
		Assert.Contains("EtceteraAndroid.showWebView(\"https://twitter.com/", game.Log);
		Assert.Equal(0, game.Quit());
	}

	[Fact]
	public void EscapeAsksBeforeQuitting()
	{
		using var game = Menu();
		game.Do("key Escape");
		Assert.True(game.Shows("quit the game?") && !game.Shows("NewGameBtn.png"));
		Press(game, "\"Cancel\"");
		Assert.True(!game.Shows("quit the game?") && game.Shows("NewGameBtn.png"));
		game.Do("key Escape");
		// The game ends: the screen can no longer be read back (or the command no longer sent).
		var stopped = Assert.ThrowsAny<Exception>(() => Press(game, "\"Yes\""));
		Assert.True(stopped is IOException || stopped.Message.Contains("the game stopped"), stopped.Message);
		Assert.DoesNotContain("Exception:", game.Log);
	}

	static GameProcess Menu(string data = null)
	{
		var game = new GameProcess(data);
		game.Do("frames 90");
		return game;
	}

	// Taps the button on the first line holding the text, where no other button at its depth or nearer covers it.
	static void Press(GameProcess game, string text, int frames = 30)
	{
		var buttons = game.Screen.Where(l => l.StartsWith("button") && !l.EndsWith("disabled"))
			.Select(l => (l, Regex.Match(l, @"\((-?\d+),(-?\d+) (\d+)x(\d+)\) depth ([\d.]+)").Groups.Cast<Group>().Skip(1).Select(g => (int)float.Parse(g.Value)).ToArray())).ToList();
		var (line, b) = buttons.FirstOrDefault(o => o.l.Contains(text));
		Assert.True(line != null, "no button " + text + "\n" + string.Join("\n", game.Screen));
		for (int y = b[1] + 1; y < Math.Min(b[1] + b[3] - 1, 1280); y++)
			for (int x = b[0] + 1; x < Math.Min(b[0] + b[2] - 1, 720); x++)
				if (!buttons.Any(o => o.l != line && o.Item2[4] <= b[4] && x > o.Item2[0] && x < o.Item2[0] + o.Item2[2] && y > o.Item2[1] && y < o.Item2[1] + o.Item2[3])) {
					game.Do("tap " + x + " " + y, "frames " + frames);
					return;
				}
		Assert.Fail("button covered: " + text);
	}

	// The save store's file: the entry count, then each key and value as a length and UTF-16 units.
	static Dictionary<string, string> ReadSave(string data)
	{
		using var reader = new BinaryReader(File.OpenRead(Path.Combine(data, "AdvancedPlayerPrefs.dat")));
		Func<string> read = () => new string(Enumerable.Range(0, reader.ReadInt32()).Select(i => (char)reader.ReadUInt16()).ToArray());
		return Enumerable.Range(0, reader.ReadInt32()).Select(i => (key: read(), value: read())).ToDictionary(e => e.key, e => e.value);
	}

	static string SavedGame(params string[] pairs)
	{
		string data = GameProcess.NewDataPath();
		using var writer = new BinaryWriter(File.Create(Path.Combine(data, "AdvancedPlayerPrefs.dat")));
		pairs = pairs.Concat(new[] { "LastDateTime", DateTime.Now.ToString() }).ToArray();
		writer.Write(pairs.Length / 2);
		foreach (string s in pairs) {
			writer.Write(s.Length);
			foreach (char c in s) writer.Write((ushort)c);
		}
		return data;
	}
}
