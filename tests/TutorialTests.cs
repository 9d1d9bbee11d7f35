using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class TutorialTests
{
	[Fact]
	public void TutorialRunsFromTheMenuThroughItsBattleToTheMainMenuAndClearsTheSave()
	{
		using var game = new GameProcess();
		game.Do("frames 90");
		game.Tap("PlayTutBtn.png", 30);
		game.Tap("\"Start\"", 30);
		See(game, "Ah, my lord, you are here!");
		Continue(game, 4);
		game.Tap("\"Next Week\"", 60);
		See(game, "Every week, your city gathers");
		Continue(game, 3);
		See(game, "The stockpile has a limit");
		See(game, "Arrow1.png");
		Continue(game, 2);
		int[] city = At(game, "world city");
		TapAt(game, city[0] + 200, city[1] + 400);
		game.Tap("Explore", 45);
		See(game, "You can only explore at the edge");
		Continue(game, 1);
		game.Tap("\"Next Week\"", 60);
		See(game, "The city is now ready for an upgrade!");
		Continue(game, 2);
		game.Tap("UpgradeBtn1.png");
		See(game, "Training Grounds");
		game.Tap("UpgradeBtn2.png", 45);
		See(game, "With that expansion built");
		See(game, "\"3/6\"");
		Continue(game, 2);
		game.Tap("\"Next Week\"", 60);
		See(game, "Great gods! A monster nest!");
		Continue(game, 1);
		int[] nest = At(game, "world nest");
		TapAt(game, nest[0], nest[1]);
		game.Tap("Launch Attack", 30);
		See(game, "Most bold, sire.");
		Continue(game, 1);
		game.Tap("\"Next Week\"", 60);
		game.Tap("\"Next Week\"", 60);
		See(game, "Train a new settler now");
		Continue(game, 1);
		game.Tap("\"Settler\"", 45);
		city = At(game, "world city");
		TapAt(game, city[0] - 300, city[1] - 400);
		game.Tap("Found city", 30);
		game.Tap("\"Found\"", 60);
		See(game, "cities cannot just be placed");
		Continue(game, 2);
		game.Tap("\"Next Week\"", 60);
		game.Tap("\"Next Week\"", 60);
		See(game, "has reached\\nthe monster nest!");
		game.Tap("To Battle", 60);
		See(game, "Ah, glorious combat!");
		See(game, "unit Monster_Archer hp 1 enemy");
		Continue(game, 3);
		game.Tap("Next turn", 120);
		See(game, "Simply charging forward");
		Continue(game, 2);
		game.Tap("card Grit");
		Assert.False(game.Shows("\"Play\""));
		game.Tap("card Mounted_move");
		game.Tap("\"Play\"", 30);
		See(game, "Select a cavalry unit");
		int[] cavalry = At(game, "world unit Cavalry");
		TapAt(game, cavalry[0], cavalry[1], 60);
		See(game, "Select an nearby");
		int[] enemy = At(game, "world unit Monster_Archer");
		TapAt(game, (cavalry[0] + enemy[0]) / 2, enemy[1], 45);  // two columns on, in the enemy archer's row
		See(game, "You have commanded, spent the");
		Continue(game, 2);
		game.Tap("Next turn", 150);
		See(game, "Spectacular! Glorious!");
		Assert.False(game.Shows("Monster_Archer"));
		Continue(game, 1);
		game.Tap("card Bounty");
		game.Tap("\"Play\"", 45);
		See(game, "That will give us 25 materials");
		Continue(game, 1);
		int[] archer = At(game, "world unit Archer");
		TapAt(game, archer[0], archer[1], 60);
		See(game, "He will not move, sire");
		See(game, "CombatPanel.png");
		Continue(game, 1);
		game.Tap("Next turn", 150);
		See(game, "Card bonus: 1       25");
		game.Tap("Choose spoils", 30);
		See(game, "Your first victory!");
		Continue(game, 1);
		game.Tap("Select card", 60);
		See(game, "We've won Victory points");
		Continue(game, 2);
		int[] second = Nearest(game, "world city");
		int[] mine = Near(game, "world tile Mountains", second, 100).OrderBy(p => p[1] - 1000 * p[0]).First();
		TapAt(game, mine[0], mine[1]);
		game.Tap("Build mine", 30);
		See(game, "it will be ready.");
		Continue(game, 1);
		game.Tap("DeckBtn.png", 30);
		See(game, "card Bounty");
		game.Tap("\"Close\"", 30);
		See(game, "there are many\\ndifferent types of card.");
		Continue(game, 4);
		See(game, "it's the land itself. It's dying...");
		Continue(game, 4);
		city = Nearest(game, "world city");
		string first = game.Screen.First(l => l.StartsWith("world city") && l.EndsWith("at (" + city[0] + "," + city[1] + ")"));
		TapAt(game, city[0] - 40, city[1] + 25);
		game.Tap("View City", 30);
		See(game, "text \"Cancel\" disabled");
		game.Tap("\"Abandon\"", 30);
		game.Tap("\"Ok\"", 45);
		Assert.DoesNotContain(first, game.Screen);
		foreach (int[] tile in Near(game, "world tile Plains", city, 300).Where(p => Math.Abs(p[0] - city[0]) + Math.Abs(p[1] - city[1]) >= 300)) {
			TapAt(game, tile[0], tile[1]);
			if (game.Shows("text \"Found city")) break;
		}
		game.Tap("Found city", 30);
		game.Tap("\"Found\"", 60);
		See(game, "Farewell, sire... I will miss you.");
		game.Do("pause");
		Assert.Contains("tutorialState", File.ReadAllText(SavePath(game)).Replace("\0", ""));
		game.Tap("Main menu", 45);
		See(game, "PlayTutBtn.png");
		Assert.False(game.Shows("ContinueBtn.png"));
		Assert.Equal(0, game.Quit());
		string save = File.ReadAllText(SavePath(game)).Replace("\0", "");
		Assert.DoesNotContain("Turns", save);
		Assert.DoesNotContain("tutorialState", save);
		Assert.Contains("tutorialPlayed", save);
	}

	[Fact]
	public void ControlsAStepDisallowsStayOffAndLeavingByThePauseMenuClearsTheSave()
	{
		using var game = new GameProcess();
		game.Do("frames 90");
		game.Tap("PlayTutBtn.png", 30);
		game.Tap("\"Start\"", 30);
		Assert.False(game.Shows("\"Next Week\""));
		Continue(game, 4);
		See(game, "\"Next Week\"");
		game.Do("key Escape", "frames 10");
		game.Tap("ArmyBtn.png");
		game.Tap("DeckBtn.png");
		Assert.False(game.Shows("Paused") || game.Shows("Your Army") || game.Shows("\"Close\""));
		int[] city = At(game, "world city");
		TapAt(game, city[0] + 100, city[1] + 400);
		Assert.False(game.Shows("Explore"));
		game.Tap("\"Next Week\"", 60);
		Continue(game, 5);
		See(game, "Arrow1.png");
		TapAt(game, city[0] + 200, city[1] + 400);
		See(game, "Explore");
		Assert.False(game.Shows("\"Next Week\""));
		game.Tap("panelBG.png");
		game.Tap("Main Menu", 45);
		See(game, "PlayTutBtn.png");
		Assert.False(game.Shows("ContinueBtn.png") || game.Shows("TutorialFrame.png"));
		Assert.Equal(0, game.Quit());
		string save = File.ReadAllText(SavePath(game)).Replace("\0", "");
		Assert.DoesNotContain("tutorialState", save);
		Assert.DoesNotContain("Turns", save);
	}

	static void See(GameProcess game, string text)
	{
		Assert.True(game.Shows(text), text + " not on screen:\n" + string.Join("\n", game.Screen.Where(l => !l.StartsWith("world tile"))));
	}

	static void Continue(GameProcess game, int times)
	{
		for (int i = 0; i < times; i++) game.Tap("\"Continue\"", 8);
	}

	static void TapAt(GameProcess game, int x, int y, int frames = 30) { game.Do("tap " + x + " " + y, "frames " + frames); }

	// The screen position of the first world object whose line starts with the text, or of the one nearest the screen's centre.
	static int[] At(GameProcess game, string what) { return All(game, what).First(); }

	static int[] Nearest(GameProcess game, string what) { return All(game, what).OrderBy(p => Math.Abs(p[0] - 360) + Math.Abs(p[1] - 640)).First(); }

	static IEnumerable<int[]> All(GameProcess game, string what)
	{
		return game.Screen.Where(l => l.StartsWith(what)).Select(l => Regex.Match(l, @"at \((-?\d+),(-?\d+)\)$"))
			.Select(m => new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value) }).ToList();
	}

	static IEnumerable<int[]> Near(GameProcess game, string what, int[] p, int distance)
	{
		return All(game, what).Where(q => Math.Abs(q[0] - p[0]) <= distance && Math.Abs(q[1] - p[1]) <= distance);
	}

	static string SavePath(GameProcess game) { return Path.Combine(game.DataPath, "AdvancedPlayerPrefs.dat"); }
}
