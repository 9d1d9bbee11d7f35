// The world map jobs, played through the start: the starting city and HUD, weeks, exploring and founding,
// building, the city and its upgrades, the army, deck, emperor and pause windows, victory and defeat.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Runs the game as a separate process through GameProcess and drives it by pressing labels,
/// tapping and dragging screen points and stepping frames. After quitting or pausing, each test
/// reads the screen lines and the save as key/value pairs. Each test either starts a new game or
/// continues a copy of one lazily built started game whose save it may edit first, which lets it
/// begin in a later week or with given buildings, food, material and cards. World tiles are drawn
/// 100 pixels apart, so tile offsets are multiplied by 100 around the city's drawn point, and Q
/// quotes a label the way screen lines show drawn text.
/// </summary>
public class WorldMapTests
{
	/// <summary>
	/// Offsets in tile units of the twelve tiles WorkedTiles scales around the city: the eight
	/// neighbours plus the four tiles two steps away along the axes; with the centre added this is
	/// the cross built further down.
	/// </summary>
	static readonly (int, int)[] Worked = { (0, 1), (0, -1), (1, 0), (-1, 0), (1, 1), (1, -1), (-1, 1), (-1, -1), (0, 2), (0, -2), (2, 0), (-2, 0) };

	[Fact]
	public void StartingCityHudCityBarAndNestBar()
	{
		using var g = GameProcess.NewGame();
		g.See("Starting city", "Name your starting city:");
		// The suggested name sits between "- " and " -" in a quoted line, and later checks look
		// the city up as "world city " plus this name.
		string name = Regex.Match(string.Join("\n", g.Screen), "\"- (.+) -\"").Groups[1].Value;
		g.Press(Q("Start"), 10);
		// The starting material of 110 is what the Next Week test adds the city's income to, and
		// the 19 becomes 20 when a strife card joins the deck.
		g.See("world city " + name, Q("110"), Q("2/6"), Q("19"), "panelBG.png", "EmperorIcon2.png", "CityBtn2.png", "Next Week");
		var (cx, cy) = g.At("world city");
		var forest = g.Tiles().First(t => t.Value == "Forest").Key;
		g.Do($"tap {forest.x} {forest.y}", "frames 15");
		g.See(Q("5/week"), Q("0/week"));
		// This drag moves the view by (-200, -100), so the city's drawn point must move left by
		// more than 150 and up by more than 50.
		g.Do("drag 360 700 160 600", "frames 15");
		Assert.True(g.At("world city").x < cx - 150 && g.At("world city").y < cy - 50);
		// Four long drags push the view far off; a tile must still lie within 60 pixels of the
		// point (360, 640).
		for (int i = 0; i < 4; i++) g.Do("drag 200 300 700 1200", "frames 30");
		Assert.Contains(g.Tiles().Keys, t => Math.Abs(t.x - 360) <= 60 && Math.Abs(t.y - 640) <= 60);
		// The first CityBtn1 press recentres the view so the city is drawn at (360, 640); pressing
		// it a second time opens the city window.
		g.Press("CityBtn1.png", 30);
		Assert.Equal((360, 640), g.At("world city"));
		g.See("View City", Q("2/week"));
		g.Press("CityBtn1.png", 30);
		g.See("City food income: ", "Empire waste level: none", "Upgrade in approx. 1 week", "City material income: ", @"Tier 1:\nNo upgrade");
		g.Press(Q("Abandon"), 10);
		g.See(@"You cannot abandon this city;\nit is your only city.");
		g.Press(Q("Ok"), 30);
		g.Press("CityBtn2.png", 30);
		g.See("world nest at (360,640)", "Launch Attack");
		var save = Quit(g);
		// '|' separates cities and '+' separates a city's fields, so the whole value is one city
		// whose first field is the chosen name.
		Assert.Matches("^" + name + @"\+[^|]*$", save["Cities"]);
		Assert.Equal("1", save["Turns"]);
	}

	[Fact]
	public void NextWeekGathersGrowsTheCityAndItsFirstBuildingTrainsAWarrior()
	{
		using var g = GameProcess.NewGame();
		g.Press(Q("Start"), 10);
		g.Press("CityBtn1.png", 30);
		g.Press("CityBtn1.png", 30);
		// The income is read from the city window so the material after a week can be predicted as
		// 110 plus it.
		int income = int.Parse(Regex.Match(string.Join("\n", g.Screen), @"City material income: (\d+)").Groups[1].Value);
		g.Press(Q("Cancel"), 10);
		Assert.False(g.Shows("text \"2\""));
		g.Press("Next Week", 90);
		Assert.False(g.Shows("TutorialFrame.png"));
		g.See("Expansions", "Free explore", "Settler", "Material influx", Q($"{110 + income}"));
		g.Press("Expansions", 10);
		g.See("Choose building", "Training Grounds", "Shaman's Hut", "UpgradeBtn2.png disabled");
		g.Press(Q("Back"), 10);
		g.Press("Expansions", 10);
		// Building the first expansion brings material from 110 + income down to 90 + income, a
		// cost of 20.
		g.Press("UpgradeBtn2.png", 90);
		g.See(Q("3/6"), Q($"{90 + income}"), "text \"2\"");
		var save = Quit(g);
		Assert.Equal(("2", 6), (save["Turns"], save["PlayerUnits"].Length));
		Assert.Contains("+Grounds+", save["Cities"]);
		// Every nest's second '+' field must be "1" after one week.
		Assert.All(save["Nests"].Split('|'), n => Assert.Equal("1", n.Split('+')[1]));
	}

	[Fact]
	public void ExploringRevealsLandAndASettlerFoundsASecondCityThatCanBeAbandoned()
	{
		using var g = GameProcess.NewGame();
		g.Press(Q("Start"), 10);
		var (cx, cy) = g.At("world city");
		var tiles = g.Tiles();
		// The 3×3 block of tiles centred four tiles below the city.
		var around = Square.Select(o => (cx + 100 * o.Item1, cy + 400 + 100 * o.Item2)).ToList();
		// Exploring costs 4 for each unexplored tile in the block; with all nine unexplored the
		// button reads "Explore\n36 ".
		Build(g, (cx, cy + 400), $@"Explore\n{4 * around.Count(t => tiles[t].EndsWith("unexplored"))} ", 90);
		g.Press("Settler", 90);
		tiles = g.Tiles();
		Assert.DoesNotContain(around, t => tiles[t].EndsWith("unexplored"));
		// The site is the first Plains or Forest tile among the three just below the explored
		// block.
		var site = new[] { cx, cx - 100, cx + 100 }.Select(x => (x, y: cy + 500)).First(t => tiles[t] == "Plains" || tiles[t] == "Forest");
		Build(g, site, "Found city");
		g.See("Name your new city:", "A city here will yield:");
		// Cancelling the naming window must leave no city; the button is pressed again to found it
		// for real.
		g.Press(Q("Cancel"), 10);
		Assert.False(g.Shows("Name your new city:"));
		Build(g, site, "Found city");
		string name = Regex.Match(string.Join("\n", g.Screen), "\"- (.+) -\"").Groups[1].Value;
		g.Press(Q("Found"), 120);
		g.See("world city " + name);
		// The save is read here while the same process keeps running.
		g.Do("pause");
		var save = GameProcess.ReadSave(g.DataPath);
		Assert.Equal((2, "0", "True"), (save["Cities"].Split('|').Length, save["settlers"], save["exploredArea"]));
		Build(g, g.At("world city " + name), "View City");
		// Two cities give a waste level of 20%.
		g.See("Empire waste level: 20% (2 cities)");
		g.Press(Q("Abandon"), 10);
		g.See(@"Abandon your city?\n\nYou will get 1 strife card.");
		g.Press(Q("Ok"), 60);
		Assert.False(g.Shows("world city " + name));
		// Abandoning adds one strife card, taking the deck from 19 to 20, and leaves a ruin in the
		// save.
		g.See(Q("20"));
		save = Quit(g);
		Assert.DoesNotContain(name, save["Cities"]);
		Assert.Equal(20, save["Cards"].Split('|').Length);
		Assert.NotEqual("", save["Ruins"]);
	}

	[Fact]
	public void MinesTownsAndTowersAreBuiltOnWorkedLandAndCountDown()
	{
		using var g = GameProcess.NewGame();
		g.Press(Q("Start"), 10);
		var (tiles, worked) = WorkedTiles(g);
		var mountain = worked.First(t => tiles[t] == "Mountains");
		var gems = worked.First(t => tiles[t] == "Gems");
		var land = worked.Where(t => tiles[t] == "Plains" || tiles[t] == "Forest").ToList();
		var sites = new[] { land[0], land[1], mountain, gems };
		// The town, tower and mine cost 30 + 30 + 40 = 100 of the starting 110, leaving 10, which
		// is less than the 60 the gems mine needs.
		Build(g, land[0], "Build town, 30");
		Build(g, land[1], "Build tower, 30");
		Build(g, mountain, "Build mine, 40");
		Build(g, gems, @"Can't build mine\n(need 60");
		g.See(Q("10"));
		// Countdown labels drawn over each tile; the gems tile has none because nothing was built
		// there.
		Assert.Equal(new[] { "2", "2", "3", null }, sites.Select(t => LabelAt(g, t)));
		g.Press("Next Week", 90);
		// The Material influx reward covers the gems mine's 60.
		g.Press("Material influx", 60);
		Build(g, gems, "Build mine, 60");
		// After one week each earlier countdown has dropped by one, and the newly started gems
		// mine shows 4.
		Assert.Equal(new[] { "1", "1", "2", "4" }, sites.Select(t => LabelAt(g, t)));
		g.Press("Next Week", 90);
		// Town and tower are finished after two weeks, so their labels are gone.
		Assert.Equal(new[] { null, null, "1", "3" }, sites.Select(t => LabelAt(g, t)));
		g.Do("pause");
		// Tile entries of at least 10 characters with something other than '-' at index 1 count as
		// built, and their three characters from index 1 are compared in sorted order.
		var built = GameProcess.ReadSave(g.DataPath)["Tiles"].Split('|').Where(t => t.Length >= 10 && t[1] != '-').Select(t => t.Substring(1, 3));
		Assert.Equal(new[] { "003", "004", "011", "032" }, built.OrderBy(t => t));
	}

	[Fact]
	public void ArmyDeckEmperorAndPauseWindows()
	{
		using var g = GameProcess.NewGame();
		g.Press(Q("Start"), 10);
		g.Press("ArmyBtn.png", 10);
		g.See("Your Army");
		// The army shows two War units and twelve HP images, and Disband only appears once a unit
		// is picked.
		Assert.Equal((2, 12, false), (Count(g, "image War.png"), Count(g, "image HP_Texture.png"), g.Shows("Disband")));
		g.Press("War.png", 10);
		g.Press(Q("Disband"), 10);
		g.See("Disband this unit?");
		g.Press(Q("Cancel"), 10);
		// Cancelling the confirmation keeps both units; confirming leaves one.
		Assert.Equal(2, Count(g, "image War.png"));
		g.Press("War.png", 10);
		g.Press(Q("Disband"), 10);
		g.Press(Q("Ok"), 10);
		Assert.Equal(1, Count(g, "image War.png"));
		g.Press("DeckBtn.png", 10);
		Assert.False(g.Shows("Your Army"));
		// The drag scrolls the deck window sideways until the strife card entry is shown.
		g.Do("drag 160 540 560 540", "frames 30");
		g.See("Your deck", "Strife card - cannot be played", "(x3)");
		g.Press(Q("Close"), 10);
		Assert.False(g.Shows("Your deck"));
		// The unit count falls from 2/6 to 1/6 after the disband.
		g.See(Q("1/6"));
		g.Press("EmperorIcon2.png", 10);
		g.See("the War Chief", "level 1 - goal: 80 points");
		g.Press(Q("Back"), 10);
		g.Do("key Escape");
		g.See("Paused");
		g.Press(Q("Resume"), 10);
		Assert.False(g.Shows("Paused"));
		// Each menu entry reached from panelBG opens its own window, and that window's close
		// button must return to the map.
		foreach (var (button, shown, close) in new[] { ("Options", "Sound ON", "Back"), ("Help", "1/30:", "Close") })
		{
			g.Press("panelBG.png", 10);
			g.Press(Q(button), 10);
			g.See(shown);
			g.Press(Q(close), 10);
			g.See("Next Week");
		}
		Assert.Equal(2, Quit(g)["PlayerUnits"].Length);
	}

	[Fact]
	public void ShamanHutLetsThePlayerPickASpellCard()
	{
		using var g = Grow("", 1, "Shaman's Hut");
		g.See("Choose one card", "Select card");
		// The card drawn widest is taken as the one in the centre of the picker.
		Func<string> centre = () => g.Screen.Where(l => l.StartsWith("card ")).OrderBy(l => -GameProcess.Box(l).w).First();
		string first = centre();
		// Dragging left must bring a different card to the centre.
		g.Do("drag 620 590 120 590", "frames 30");
		Assert.NotEqual(first, centre());
		Assert.True(g.Shows("You have none of this card.") || g.Shows("You already have"));
		g.Press("Select card", 60);
		g.See(Q("20"));
		Assert.False(g.Shows("Choose one card"));
		var save = Quit(g);
		// Picking a card adds it to the deck (19 to 20) and spends the single gem.
		Assert.Equal((20, "0"), (save["Cards"].Split('|').Length, save["gems"]));
		Assert.Contains("+Hut+", save["Cities"]);
	}

	[Fact]
	public void LaterBuildingsWidenTheWorkAreaTrainAnArcherAndRemoveStrife()
	{
		// The quoted prefix matches a button label that begins with "Farms".
		using (var g = Grow("Grounds", 0, "\"Farms"))
		{
			var (cx, cy) = g.At("world city");
			// A tile outside the large cross is worked now: it can be built on.
			g.Do($"tap {cx + 200} {cy + 100}", "frames 10");
			g.See("Build town, 30");
			Assert.Contains("+Grounds/Farm+Player+farmsCross+", Quit(g)["Cities"]);
		}
		// With Training Grounds and one gem, the Tower trains an archer, taking the unit count to
		// 3/6.
		using (var g = Grow("Grounds", 1, Q("Tower")))
		{
			g.See(Q("3/6"));
			g.Press("ArmyBtn.png", 10);
			g.See("image Arc.png");
			Assert.Equal(0, g.Quit());
		}
		// The Keep trashes two cards, taking the deck from 19 to 17.
		using (var g = Grow("Grounds/Tower", 2, Q("Keep")))
		{
			g.See(Q("17"));
			var save = Quit(g);
			Assert.Equal((17, "2"), (save["Cards"].Split('|').Length, save["cardsTrashed"]));
		}
		using (var g = Grow("Grounds/Tower", 2, Q("Keep"), "Markus"))
		{
			// The Senator's keeps destroy a third Strife card.
			var save = Quit(g);
			Assert.Equal((16, "3"), (save["Cards"].Split('|').Length, save["cardsTrashed"]));
		}
	}

	[Fact]
	public void CityWithThreeBuildingsThrowsAFeastOrIsAbandonedForASettlerLeavingRuins()
	{
		// A city with 99 food and three buildings grows next week; material is set to 200 and
		// victory points to 23.
		using var g = Continue(s => { SetCity(s, 99, "Grounds/Farm/Longhouse"); s["material"] = "200"; s["victoryPoints"] = "23"; });
		g.Press("Next Week", 90);
		// With only one city, abandoning is refused, and material is already at its maximum.
		g.See("Throw feast", "Can't abandon; this is your only city!", @"At maximum\nmaterials");
		// Pressing the maximum-material option must leave the feast choice open.
		g.Press("At maximum", 10);
		g.See("Throw feast");
		g.Press("Throw feast", 60);
		Assert.False(g.Shows("Throw feast"));
		var save = Quit(g);
		// The feast adds 2 victory points, from 23 to 25, crossing the 25-point achievement, while
		// material stays at 200.
		Assert.Equal(("25", "200"), (save["victoryPoints"], save["material"]));
		Assert.Contains("achievement_25_victory_points=True", save["achievements"]);
		// A fresh process on the same data must keep the achievement.
		using (var again = new GameProcess(g.DataPath)) {
			again.Do("frames 30");
			Assert.Contains("achievement_25_victory_points=True", Quit(again)["achievements"]);
		}
		Assert.EndsWith("+1", save["Cities"]);
		// A second city is appended after '|', so abandoning the growing first city is allowed.
		using var g2 = Continue(s => { SetCity(s, 99, "Grounds/Farm/Longhouse"); s["Cities"] += "|Stonebridge+0+0+24+0+6+22,17,0++Player+largeCross+0+0"; });
		g2.Press("Next Week", 90);
		var ruin = g2.At("world city Juniper Vale");
		g2.Press("Abandon city", 60);
		Assert.False(g2.Shows("world city Juniper Vale"));
		g2.Do($"tap {ruin.x} {ruin.y}", "frames 10");
		g2.See(@"Cannot settle\n(ruins)");
		save = Quit(g2);
		// One settler is gained, and the only city left carries the appended city's seventh field.
		Assert.Equal(("1", "22,17,0"), (save["settlers"], save["Cities"].Split('+')[6]));
		Assert.StartsWith("17,17,0", save["Ruins"]);
		// Four copies of the unit list, with no buildings, lead to the Police Purge choice, which
		// trashes a card.
		using var g3 = Continue(s => { SetCity(s, 99, ""); s["PlayerUnits"] = string.Concat(Enumerable.Repeat(s["PlayerUnits"], 4)); });
		g3.Press("Next Week", 90);
		g3.Press("Police Purge", 60);
		save = Quit(g3);
		Assert.Equal("1", save["trashes"]);
	}

	[Fact]
	public void ReachingTheGoalIsAVictoryThatLevelsTheEmperorUp()
	{
		// 80 points is the level 1 goal; the victory screen appears only after the week's reward
		// is chosen.
		using (var g = Continue(s => { SetCity(s, 99, ""); s["victoryPoints"] = "80"; }))
		{
			g.Press("Next Week", 90);
			g.See("Expansions");
			Assert.False(g.Shows("Victory"));
			g.Press("Free explore", 90);
			g.See("Victory", "During the course of 2 weeks", "80 Victory Points", "graduated to Level 2!");
			g.Press("Keep Going!", 10);
			g.Press("Next Week", 90);
			Assert.False(g.Shows("Victory"));
			Assert.Equal("2", Quit(g)["_level"]);
		}
		// With no food the city does not grow, so Next Week leads straight to the end screen, and
		// leaving to the main menu still records level 2.
		using (var g = Continue(s => { SetCity(s, 0, ""); s["victoryPoints"] = "80"; }))
		{
			g.Press("Next Week", 90);
			g.Press(Q("Main Menu"), 30);
			g.See("ContinueBtn.png");
			Assert.Equal("2", Quit(g)["_level"]);
		}
	}

	[Fact]
	public void LosingTheLastCityInABattleIsADefeat()
	{
		using (var g = GameProcess.NewGame())
		{
			g.Press(Q("Start"), 10);
			bool lost = false;
			// Labels tried in this order; the first one shown is pressed, otherwise 30 frames
			// pass, for at most 100 rounds or until defeat.
			string[] steps = { "Free explore", "To Battle", "End Battle", "ArmyPanelBtn3.png", Q("Ok"), "Next Week" };
			for (int i = 0; i < 100 && !g.Shows("You have been defeated!"); i++)
			{
				// "City lost" may show in any round before the defeat, so it is remembered.
				lost |= g.Shows("City lost");
				string step = steps.FirstOrDefault(t => g.Shows(t));
				if (step == null) g.Do("frames 30"); else g.Press(step, 60);
			}
			Assert.True(lost);
			g.See("Defeat", "You have been defeated!");
			g.Press(Q("Main Menu"), 30);
			g.See("NewGameBtn.png");
			Assert.False(g.Shows("ContinueBtn.png"));
			// After a defeat the save keeps no Cities key and the menu offers no Continue.
			Assert.False(Quit(g).ContainsKey("Cities"));
		}
		// A save with an empty city list opens straight on the defeat screen.
		using (var g = Continue(s => s["Cities"] = ""))
		{
			g.See("You have been defeated!");
			g.Press("Play Again", 30);
			g.See("Name your starting city:");
			g.Press(Q("Start"), 10);
			g.See("world city");
			Assert.Single(Quit(g)["Cities"].Split('|'));
		}
	}

	[Fact]
	public void ExploringBuildingAndSettlingAreRefusedWithTheirReasons()
	{
		using var g = Continue(s => { SetCity(s, 99, ""); s["material"] = "20"; s["settlers"] = "1"; });
		g.Press("CityBtn1.png", 30);
		var (tiles, worked) = WorkedTiles(g);
		var (cx, cy) = g.At("world city");
		// Costs 4 for each cell that is unexplored or not drawn on screen, counted around (x, y)
		// in tile units.
		Func<int, int, (int, int)[], int> cost = (x, y, cells) =>
			4 * cells.Count(c => !tiles.TryGetValue((x + 100 * c.Item1, y + 100 * c.Item2), out string t) || t.EndsWith("unexplored"));
		int explore = cost(cx, cy + 400, Square);
		Build(g, (cx, cy + 400), $@"Cannot explore\n(need {explore} ");
		// Pressing the refused button must spend nothing and leave the tile unexplored.
		g.Press("Cannot explore", 10);
		g.See(Q("20"));
		Assert.EndsWith("unexplored", g.Tiles()[(cx, cy + 400)]);
		var mountain = worked.First(t => tiles[t] == "Mountains");
		Build(g, mountain, @"Can't build mine\n(need 40 ");
		Build(g, worked.First(t => tiles[t] == "Plains"), @"Can't build structure\n(need 30 ");
		// A tile three to the left is refused as too close to the city.
		g.Do($"tap {cx - 300} {cy}", "frames 10");
		g.See(@"Cannot settle\n(city nearby)");
		g.Press("Next Week", 90);
		g.See("Settler (1)");
		// Exactly one UpgradeBtn1 choice is disabled with 20 material.
		Assert.Single(g.Screen, l => l.Contains("UpgradeBtn1.png disabled"));
		g.Press("Material influx", 60);
		Build(g, (cx, cy + 400), $@"Explore\n{explore} ", 90);
		tiles = g.Tiles();
		var cross = Square.Concat(new[] { (2, 0), (-2, 0), (0, 2), (0, -2) }).ToArray();
		var sites = new[] { cx - 100, cx, cx + 100 }.Select(x => (x, y: cy + 500)).ToList();
		var land = worked.Where(t => tiles[t] == "Plains" || tiles[t] == "Forest").ToList();
		// The town and tower spend material so that settling the sites below is refused for lack
		// of material.
		Build(g, land[0], "Build town, 30");
		Build(g, land[1], "Build tower, 30");
		foreach (var site in sites)
		{
			g.Do($"tap {site.x} {site.y}", "frames 10");
			// Mountains and gems tiles are refused for their terrain; other sites for the cross
			// cost around them.
			string reason = tiles[site] == "Mountains" ? "(mountains)" : tiles[site] == "Gems" ? "(gems)" : $"(need {cost(site.x, site.y, cross)} ";
			g.See(@"Cannot settle\n" + reason);
		}
	}

	[Fact]
	public void WeeksWearOutWorkedLandAddGritOrValorEveryTenthAndSendArmiesOnTheirDays()
	{
		// Turn 8 with no armies and a city that won't grow; two tile entries are rewritten before
		// loading.
		using var g = Continue(s =>
		{
			SetCity(s, 0, "");
			s["Turns"] = "8";
			s["Armies"] = "";
			string[] t = s["Tiles"].Split('|');
			t[18 * 35 + 17] = "0-10" + "01" + t[18 * 35 + 17].Substring(6);
			t[19 * 35 + 17] = "1-10" + "01" + t[19 * 35 + 17].Substring(6);
			s["Tiles"] = string.Join("|", t);
		});
		g.Press("CityBtn1.png", 30);
		var (cx, cy) = g.At("world city");
		Assert.Equal(("Plains", "Forest"), (g.Tiles()[(cx + 100, cy)], g.Tiles()[(cx + 200, cy)]));
		g.Press("Next Week", 90);
		// After a week the Forest two tiles to the right has turned into Plains.
		Assert.Equal("Plains", g.Tiles()[(cx + 200, cy)]);
		g.Do($"tap {cx + 100} {cy}", "frames 15");
		Assert.Equal(2, Count(g, "text \"0/week\""));
		g.Do("pause");
		var save = GameProcess.ReadSave(g.DataPath);
		// At turn 9 the deck is still 19 cards and no army has been sent.
		Assert.Equal(("9", 19, ""), (save["Turns"], save["Cards"].Split('|').Length, save["Armies"]));
		g.Press("Next Week", 90);
		g.See(Q("20"));
		save = Quit(g);
		string[] cards = save["Cards"].Split('|');
		Assert.Equal(20, cards.Length);
		// The tenth week adds a 20th card whose first four characters are one of two values.
		Assert.Contains(cards[19].Substring(0, 4), new[] { "0016", "0017" });
		Assert.NotEqual("", save["Armies"]);
	}

	// ---- helpers ----

	static readonly (int, int)[] Square = new[] { -1, 0, 1 }.SelectMany(i => new[] { -1, 0, 1 }.Select(j => (i, j))).ToArray();

	/// <summary>
	/// Wraps text in double quotes to match a drawn label.
	/// </summary>
	static string Q(string text) => "\"" + text + "\"";

	/// <summary>
	/// Counts the screen lines that contain the text.
	/// </summary>
	static int Count(GameProcess g, string text) => g.Screen.Count(l => l.Contains(text));

	static Dictionary<string, string> Quit(GameProcess g)
	{
		// Quitting must return exit code 0 before the save is read.
		Assert.Equal(0, g.Quit());
		return GameProcess.ReadSave(g.DataPath);
	}


	// A started game (new game, Start, quit) that the tests copy and change.
	static readonly Lazy<string> started = new Lazy<string>(() =>
	{
		using var g = GameProcess.NewGame();
		g.Press(Q("Start"), 10);
		// The lambda runs once, and every Continue copies the data path it keeps.
		return Quit(g) != null ? g.DataPath : null;
	});

	// Continues a copy of the started game with its save changed.
	static GameProcess Continue(Action<Dictionary<string, string>> change)
	{
		// CopyData copies the started game's data, applies the change to its save, and a new
		// process runs on the copy.
		var g = new GameProcess(GameProcess.CopyData(started.Value, change));
		// Frames pass first so the menu's Continue button is on screen.
		g.Do("frames 30");
		g.Press("ContinueBtn.png", 30);
		return g;
	}

	// Sets the started game's city's stored food and buildings ("Grounds/Tower").
	static void SetCity(Dictionary<string, string> save, int food, string upgrades)
	{
		string[] city = save["Cities"].Split('+');
		(city[2], city[7]) = (food.ToString(), upgrades);
		save["Cities"] = string.Join("+", city);
	}

	// Continues a game whose city grows next week, with the given buildings and gems (and emperor), and picks a building.
	static GameProcess Grow(string upgrades, int gems, string building, string emperor = null)
	{
		// 99 food makes the city grow at the next week, which opens the Expansions choice that the
		// building is picked from.
		var g = Continue(s => { SetCity(s, 99, upgrades); s["gems"] = gems.ToString(); if (emperor != null) s["emperor"] = emperor; });
		g.Press("Next Week", 90);
		g.Press("Expansions", 10);
		g.Press(building, 90);
		return g;
	}

	// Selects the tile (unless a button, such as its own when it is selected, covers it) and presses the button.
	static void Build(GameProcess g, (int x, int y) tile, string button, int frames = 10)
	{
		// A tap on a point covered by an enabled button would press that button, so the tile is
		// tapped only when no such button covers it.
		if (!g.Screen.Any(l => l.StartsWith("button") && !l.EndsWith("disabled") && GameProcess.Inside(GameProcess.Box(l), tile.x, tile.y)))
			g.Do($"tap {tile.x} {tile.y}", "frames 10");
		g.Press(button, frames);
	}

	// The text drawn over a point, e.g. a construction countdown over its tile.
	static string LabelAt(GameProcess g, (int x, int y) p) =>
		g.Screen.Where(l => l.StartsWith("text") && GameProcess.Inside(GameProcess.Box(l), p.x, p.y)).Select(l => Regex.Match(l, "text \"(.*)\"").Groups[1].Value).FirstOrDefault();

	// The tiles on screen and the positions of the tiles the (first) city works.
	static (Dictionary<(int x, int y), string>, List<(int x, int y)>) WorkedTiles(GameProcess g)
	{
		// The worked positions are the Worked offsets times 100 around the first city's drawn
		// point, whether or not those tiles are on screen.
		var (cx, cy) = g.At("world city");
		return (g.Tiles(), Worked.Select(o => (cx + 100 * o.Item1, cy + 100 * o.Item2)).ToList());
	}
}
