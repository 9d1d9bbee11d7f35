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
		game.Tap("PlayTutBtn.png", 60);
		game.Tap("\"Start\"", 60);
		See(game, "Ah, my lord, you are here!");
		Continue(game, 4);
		game.Tap("\"Next Week\"", 120);
		See(game, "Every week, your city gathers");
		Continue(game, 3);
		See(game, "The stockpile has a limit");
		See(game, "Arrow1.png");
		Continue(game, 2);
		int[] city = At(game, "world city");
		TapAt(game, city[0] + 200, city[1] + 400);
		game.Tap("Explore", 90);
		See(game, "You can only explore at the edge");
		Continue(game, 1);
		game.Tap("\"Next Week\"", 120);
		See(game, "The city is now ready for an upgrade!");
		Continue(game, 2);
		game.Tap("UpgradeBtn1.png");
		See(game, "Training Grounds");
		game.Tap("UpgradeBtn2.png", 90);
		See(game, "With that expansion built");
		See(game, "\"3/6\"");
		Continue(game, 2);
		game.Tap("\"Next Week\"", 120);
		See(game, "Great gods! A monster nest!");
		Continue(game, 1);
		int[] nest = At(game, "world nest");
		TapAt(game, nest[0], nest[1]);
		game.Tap("Launch Attack", 60);
		See(game, "Most bold, sire.");
		Continue(game, 1);
		game.Tap("\"Next Week\"", 120);
		game.Tap("\"Next Week\"", 120);
		See(game, "Train a new settler now");
		Continue(game, 1);
		game.Tap("\"Settler\"", 90);
		city = At(game, "world city");
		TapAt(game, city[0] - 300, city[1] - 400);
		game.Tap("Found city", 60);
		game.Tap("\"Found\"", 120);
		See(game, "cities cannot just be placed");
		Continue(game, 2);
		game.Tap("\"Next Week\"", 120);
		game.Tap("\"Next Week\"", 120);
		See(game, "has reached\\nthe monster nest!");
		game.Tap("To Battle", 120);
		See(game, "Ah, glorious combat!");
		See(game, "unit Monster_Archer hp 1 enemy");
		Continue(game, 3);
		game.Tap("Next turn", 240);
		See(game, "Simply charging forward");
		Continue(game, 2);
		game.Tap("card Mounted_move");
		game.Tap("\"Play\"", 60);
		See(game, "Select a cavalry unit");
		int[] cavalry = At(game, "world unit Cavalry");
		TapAt(game, cavalry[0], cavalry[1], 60);
		See(game, "Select an nearby");
		int[] archer = At(game, "world unit Monster_Archer");
		TapAt(game, cavalry[0] - 98, archer[1] - 12, 90);
		See(game, "You have commanded, spent the");
		Continue(game, 2);
		game.Tap("Next turn", 300);
		See(game, "Spectacular! Glorious!");
		Assert.False(game.Shows("Monster_Archer"));
		Continue(game, 1);
		game.Tap("card Bounty");
		game.Tap("\"Play\"", 90);
		See(game, "That will give us 25 materials");
		Continue(game, 1);
		archer = At(game, "world unit Archer");
		TapAt(game, archer[0], archer[1], 60);
		See(game, "He will not move, sire");
		See(game, "CombatPanel.png");
		Continue(game, 1);
		game.Tap("Next turn", 300);
		See(game, "Card bonus: 1       25");
		game.Tap("Choose spoils", 60);
		See(game, "Your first victory!");
		Continue(game, 1);
		game.Tap("Select card", 120);
		See(game, "We've won Victory points");
		Continue(game, 2);
		int[] second = At(game, "world city", 1);
		int[] mine = Near(game, "world tile Mountains", second, 100).OrderBy(p => p[1] - 1000 * p[0]).First();
		TapAt(game, mine[0], mine[1]);
		game.Tap("Build mine", 60);
		See(game, "it will be ready.");
		Continue(game, 1);
		game.Tap("DeckBtn.png", 60);
		See(game, "card Bounty");
		game.Tap("\"Close\"", 60);
		See(game, "there are many\\ndifferent types of card.");
		Continue(game, 4);
		See(game, "it's the land itself. It's dying...");
		Continue(game, 4);
		city = At(game, "world city");
		string first = game.Screen.First(l => l.StartsWith("world city"));
		TapAt(game, city[0] - 40, city[1] + 25);
		game.Tap("View City", 60);
		game.Tap("\"Abandon\"", 60);
		game.Tap("\"Ok\"", 90);
		Assert.DoesNotContain(first, game.Screen);
		foreach (int[] tile in Near(game, "world tile Plains", city, 300).Where(p => System.Math.Abs(p[0] - city[0]) + System.Math.Abs(p[1] - city[1]) >= 300)) {
			TapAt(game, tile[0], tile[1]);
			if (game.Shows("text \"Found city")) break;
		}
		game.Tap("Found city", 60);
		game.Tap("\"Found\"", 120);
		See(game, "Farewell, sire... I will miss you.");
		game.Do("pause");
		Assert.Contains("tutorialState", File.ReadAllText(SavePath(game)).Replace("\0", ""));
		game.Tap("Main menu", 90);
		See(game, "PlayTutBtn.png");
		Assert.False(game.Shows("ContinueBtn.png"));
		Assert.Equal(0, game.Quit());
		string save = File.ReadAllText(SavePath(game)).Replace("\0", "");
		Assert.DoesNotContain("Turns", save);
		Assert.DoesNotContain("tutorialState", save);
		Assert.Contains("tutorialPlayed", save);
	}

	static void See(GameProcess game, string text)
	{
		Assert.True(game.Shows(text), text + " not on screen:\n" + string.Join("\n", game.Screen.Where(l => !l.StartsWith("world tile"))));
	}

	static void Continue(GameProcess game, int times)
	{
		for (int i = 0; i < times; i++) game.Tap("\"Continue\"");
	}

	static void TapAt(GameProcess game, int x, int y, int frames = 30) { game.Do("tap " + x + " " + y, "frames " + frames); }

	// The screen position of the n-th world object whose line starts with the text.
	static int[] At(GameProcess game, string what, int n = 0) { return All(game, what).ElementAt(n); }

	static System.Collections.Generic.IEnumerable<int[]> All(GameProcess game, string what)
	{
		return game.Screen.Where(l => l.StartsWith(what)).Select(l => Regex.Match(l, @"at \((-?\d+),(-?\d+)\)$"))
			.Select(m => new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value) }).ToList();
	}

	static System.Collections.Generic.IEnumerable<int[]> Near(GameProcess game, string what, int[] p, int distance)
	{
		return All(game, what).Where(q => System.Math.Abs(q[0] - p[0]) <= distance && System.Math.Abs(q[1] - p[1]) <= distance);
	}

	static string SavePath(GameProcess game) { return Path.Combine(game.DataPath, "AdvancedPlayerPrefs.dat"); }
}
