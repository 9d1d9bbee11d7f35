/*
 * Plays the tutorial step by step in a game process. The first test follows every step from the
 * menu through a battle and the founding of a new city back to the main menu. The second checks
 * that controls outside the current step do nothing and that leaving by the pause menu ends the
 * tutorial. Advisor messages are answered with Continue, and world taps are placed relative to
 * positions read from the screen, such as the city or a unit. Both tests end by reading the save
 * file as text to see which keys remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
		game.See("Ah, my lord, you are here!");
		Continue(game, 4);
		Hint(game, "Tap the Next Week button\\nto advance a week");
		game.Tap("\"Next Week\"", 60);
		game.See("Every week, your city gathers");
		Continue(game, 3);
		game.See("The stockpile has a limit");
		game.See("Arrow1.png");
		Continue(game, 2);
		Hint(game, "Tap on the tile\\nand then tap Explore");
		var city = game.At("world city");
		// The tile is found from the city's screen position, 200 right and 400 below it, so the
		// tap follows wherever the map is drawn.
		TapAt(game, city.x + 200, city.y + 400);
		game.Tap("\"Explore", 45);
		game.See("You can only explore at the edge");
		Continue(game, 1);
		game.Tap("\"Next Week\"", 60);
		game.See("The city is now ready for an upgrade!");
		Continue(game, 2);
		Hint(game, "Select Expansions.");
		game.Tap("UpgradeBtn1.png");
		game.See("Training Grounds");
		game.Tap("UpgradeBtn2.png", 45);
		game.See("With that expansion built");
		game.See("\"3/6\"");
		Continue(game, 2);
		game.Tap("\"Next Week\"", 60);
		game.See("Great gods! A monster nest!");
		Continue(game, 1);
		var nest = game.At("world nest");
		TapAt(game, nest.x, nest.y);
		game.Tap("Launch Attack", 30);
		game.See("Most bold, sire.");
		Continue(game, 1);
		game.Tap("\"Next Week\"", 60);
		game.Tap("\"Next Week\"", 60);
		game.See("Train a new settler now");
		Continue(game, 1);
		game.Tap("\"Settler\"", 45);
		city = game.At("world city");
		TapAt(game, city.x - 300, city.y - 400);
		game.Tap("Found city", 30);
		game.Tap("\"Found\"", 60);
		game.See("cities cannot just be placed");
		Continue(game, 2);
		game.Tap("\"Next Week\"", 60);
		game.Tap("\"Next Week\"", 60);
		game.See("has reached\\nthe monster nest!");
		game.Tap("To Battle", 60);
		game.See("Ah, glorious combat!");
		// The enemy archer starts with 1 hit point, and the screen must hold no Monster_Archer
		// after the next turn.
		game.See("unit Monster_Archer hp 1 enemy");
		Continue(game, 3);
		Hint(game, "\"Tap Next turn\"");
		game.Tap("\"Next turn", 120);
		game.See("Simply charging forward");
		Continue(game, 2);
		Hint(game, "Tap and then play the\\nCavalry Move card");
		game.Tap("card Grit");
		// Grit is only selected here: at this step no Play button is offered for it.
		Assert.False(game.Shows("\"Play\""));
		game.Tap("card Mounted_move");
		game.Tap("\"Play\"", 30);
		game.See("Select a cavalry unit");
		var cavalry = game.At("world unit Cavalry");
		TapAt(game, cavalry.x, cavalry.y, 60);
		game.See("Select an nearby");
		var enemy = game.At("world unit Monster_Archer");
		TapAt(game, (cavalry.x + enemy.x) / 2, enemy.y, 45);  // two columns on, in the enemy archer's row
		game.See("You have commanded, spent the");
		Continue(game, 2);
		game.Tap("\"Next turn", 150);
		game.See("Spectacular! Glorious!");
		Assert.False(game.Shows("Monster_Archer"));
		Continue(game, 1);
		game.Tap("card Bounty");
		game.Tap("\"Play\"", 45);
		game.See("That will give us 25 materials");
		Continue(game, 1);
		var archer = game.At("world unit Archer");
		TapAt(game, archer.x, archer.y, 60);
		game.See("He will not move, sire");
		game.See("CombatPanel.png");
		Continue(game, 1);
		game.Tap("\"Next turn", 150);
		game.See("Card bonus: 1       25");
		game.Tap("Choose spoils", 30);
		game.See("Your first victory!");
		Continue(game, 1);
		game.Tap("Select card", 60);
		game.See("We've won Victory points");
		Continue(game, 2);
		Hint(game, "Select the mountain near your\\ncity and build a mine");
		// The second city is the one nearest the screen centre, and the mine goes on a mountain
		// within 100 of it on both axes.
		var second = Nearest(game, "world city");
		// Ordering by y - 1000x picks the rightmost such mountain, and the topmost among equal x.
		// For (100,500) and (200,900) the keys are -99500 and -199100, so (200,900) is chosen.
		var mine = Near(game, "world tile Mountains", second, 100).OrderBy(p => p.y - 1000 * p.x).First();
		TapAt(game, mine.x, mine.y);
		game.Tap("Build mine", 30);
		game.See("it will be ready.");
		Continue(game, 1);
		Hint(game, "Open the deck window");
		game.Tap("DeckBtn.png", 30);
		game.See("card Bounty");
		game.Tap("\"Close\"", 30);
		game.See("there are many\\ndifferent types of card.");
		Continue(game, 4);
		game.See("it's the land itself. It's dying...");
		Continue(game, 4);
		city = Nearest(game, "world city");
		// The city's full line, position included, is kept so the check after Abandon can prove
		// this city is gone.
		string first = game.Screen.First(l => l.StartsWith("world city") && l.EndsWith("at (" + city.x + "," + city.y + ")"));
		TapAt(game, city.x - 40, city.y + 25);
		game.Tap("\"View City", 30);
		game.See("text \"Cancel\" disabled");
		Hint(game, "Now abandon your city");
		game.Tap("\"Abandon\"", 30);
		game.Tap("\"Ok\"", 45);
		Assert.DoesNotContain(first, game.Screen);
		Hint(game, "Build a new city somewhere");
		// Candidate plains lie within 300 of the old city on each axis, yet at least 300 from it
		// counting both axes together. Each is tapped until one offers Found city; if none does,
		// the Tap below fails its assertion.
		foreach (var tile in Near(game, "world tile Plains", city, 300).Where(p => Math.Abs(p.x - city.x) + Math.Abs(p.y - city.y) >= 300)) {
			TapAt(game, tile.x, tile.y);
			if (game.Shows("text \"Found city")) break;
		}
		game.Tap("Found city", 30);
		game.Tap("\"Found\"", 60);
		game.See("Farewell, sire... I will miss you.");
		// Pausing leaves tutorialState in the file. Going to the Main menu must remove it and
		// Turns, while tutorialPlayed stays.
		game.Do("pause");
		Assert.Contains("tutorialState", SaveText(game));
		game.Tap("Main menu", 45);
		game.See("PlayTutBtn.png");
		Assert.False(game.Shows("ContinueBtn.png"));
		Assert.Equal(0, game.Quit());
		string save = SaveText(game);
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
		// Next Week stays hidden until the first four messages are answered.
		Assert.False(game.Shows("\"Next Week\""));
		Continue(game, 4);
		game.See("\"Next Week\"");
		// Escape, the army and deck buttons, and a tile tap outside the step all open nothing
		// while the tutorial waits for Next Week.
		game.Do("key Escape", "frames 10");
		game.Tap("ArmyBtn.png");
		game.Tap("DeckBtn.png");
		Assert.False(game.Shows("Paused") || game.Shows("Your Army") || game.Shows("\"Close\""));
		var city = game.At("world city");
		TapAt(game, city.x + 100, city.y + 400);
		Assert.False(game.Shows("Explore"));
		game.Tap("\"Next Week\"", 60);
		Continue(game, 5);
		game.See("Arrow1.png");
		// The tile at +200,+400 now offers Explore, and Next Week is hidden while that step is
		// open.
		TapAt(game, city.x + 200, city.y + 400);
		game.See("\"Explore");
		Assert.False(game.Shows("\"Next Week\""));
		game.Tap("panelBG.png");
		game.Tap("Main Menu", 45);
		game.See("PlayTutBtn.png");
		Assert.False(game.Shows("ContinueBtn.png") || game.Shows("TutorialFrame.png"));
		Assert.Equal(0, game.Quit());
		string save = SaveText(game);
		Assert.DoesNotContain("tutorialState", save);
		Assert.DoesNotContain("Turns", save);
	}

	/// <summary>
	/// Answers the given number of advisor messages, each with a tap on Continue and 8 frames.
	/// </summary>
	static void Continue(GameProcess game, int times)
	{
		for (int i = 0; i < times; i++) game.Tap("\"Continue\"", 8);
	}

	// The tutorial's hint shows whole, below the screen's top edge (its panel hangs from above it).
	static void Hint(GameProcess game, string text)
	{
		// A hint missing from the screen fails the same assertion as one that sits partly above
		// the top edge.
		string line = game.Screen.FirstOrDefault(l => l.StartsWith("text") && l.Contains(text));
		Assert.True(line != null && GameProcess.Box(line).y >= 0, "hint not on screen whole: " + text + "\n" + line);
	}

	/// <summary>
	/// Taps a screen point directly, for world positions that have no text to find.
	/// </summary>
	static void TapAt(GameProcess game, int x, int y, int frames = 30) { game.Do("tap " + x + " " + y, "frames " + frames); }

	// The screen position of the world object nearest the screen's centre whose line starts with the text.
	static (int x, int y) Nearest(GameProcess game, string what) { return game.Positions(what).OrderBy(p => Math.Abs(p.x - 360) + Math.Abs(p.y - 640)).First(); }

	/// <summary>
	/// Keeps the positions inside a square around p, with both axis distances at most distance. For
	/// a distance of 300, a point at (p.x+300, p.y+300) is kept.
	/// </summary>
	static IEnumerable<(int x, int y)> Near(GameProcess game, string what, (int x, int y) p, int distance)
	{
		return game.Positions(what).Where(q => Math.Abs(q.x - p.x) <= distance && Math.Abs(q.y - p.y) <= distance);
	}

	// The save file as text (its UTF-16 units' zero bytes dropped).
	static string SaveText(GameProcess game) { return File.ReadAllText(GameProcess.SavePath(game.DataPath)).Replace("\0", ""); }
}
