// The world map jobs, played through the start: the starting city and HUD, weeks, exploring and founding,
// building, the city and its upgrades, the army, deck, emperor and pause windows, victory and defeat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class WorldMapTests
{
	static readonly (int, int)[] Worked = { (0, 1), (0, -1), (1, 0), (-1, 0), (1, 1), (1, -1), (-1, 1), (-1, -1), (0, 2), (0, -2), (2, 0), (-2, 0) };

	[Fact]
	public void StartingCityHudCityBarAndNestBar()
	{
		using var g = NewGame();
		See(g, "Starting city", "Name your starting city:");
		string name = Regex.Match(string.Join("\n", g.Screen), "\"- (.+) -\"").Groups[1].Value;
		Press(g, Q("Start"));
		See(g, "world city " + name, Q("110"), Q("2/6"), Q("19"), "panelBG.png", "EmperorIcon2.png", "CityBtn2.png", "Next Week");
		var (cx, cy) = CityAt(g);
		var forest = Tiles(g).First(t => t.Value == "Forest").Key;
		g.Do($"tap {forest.x} {forest.y}", "frames 15");
		See(g, Q("5/week"), Q("0/week"));
		g.Do("drag 360 700 160 600", "frames 15");
		Assert.True(CityAt(g).x < cx - 150 && CityAt(g).y < cy - 50);
		Press(g, "CityBtn1.png", 30);
		Assert.Equal((360, 640), CityAt(g));
		See(g, "View City", Q("2/week"));
		Press(g, "CityBtn1.png", 30);
		See(g, "City food income: ", "Empire waste level: none", "Upgrade in approx. 1 week", "City material income: ", @"Tier 1:\nNo upgrade");
		Press(g, Q("Abandon"));
		See(g, @"You cannot abandon this city;\nit is your only city.");
		Press(g, Q("Ok"), 30);
		Press(g, "CityBtn2.png", 30);
		See(g, "world nest at (360,640)", "Launch Attack");
		var save = Quit(g);
		Assert.Matches("^" + name + @"\+[^|]*$", save["Cities"]);
		Assert.Equal("1", save["Turns"]);
	}

	[Fact]
	public void NextWeekGathersGrowsTheCityAndItsFirstBuildingTrainsAWarrior()
	{
		using var g = NewGame();
		Press(g, Q("Start"));
		Press(g, "CityBtn1.png", 30);
		Press(g, "CityBtn1.png", 30);
		int income = int.Parse(Regex.Match(string.Join("\n", g.Screen), @"City material income: (\d+)").Groups[1].Value);
		Press(g, Q("Cancel"));
		Assert.False(g.Shows("text \"2\""));
		Press(g, "Next Week", 90);
		See(g, "Expansions", "Free explore", "Settler", "Material influx", Q($"{110 + income}"));
		Press(g, "Expansions");
		See(g, "Choose building", "Training Grounds", "Shaman's Hut", "UpgradeBtn2.png disabled");
		Press(g, Q("Back"));
		Press(g, "Expansions");
		Press(g, "UpgradeBtn2.png", 90);
		See(g, Q("3/6"), Q($"{90 + income}"), "text \"2\"");
		var save = Quit(g);
		Assert.Equal(("2", 6), (save["Turns"], save["PlayerUnits"].Length));
		Assert.Contains("+Grounds+", save["Cities"]);
		Assert.All(save["Nests"].Split('|'), n => Assert.Equal("1", n.Split('+')[1]));
	}

	[Fact]
	public void ExploringRevealsLandAndASettlerFoundsASecondCityThatCanBeAbandoned()
	{
		using var g = NewGame();
		Press(g, Q("Start"));
		var (cx, cy) = CityAt(g);
		var tiles = Tiles(g);
		var around = Square.Select(o => (cx + 100 * o.Item1, cy + 400 + 100 * o.Item2)).ToList();
		Build(g, (cx, cy + 400), $@"Explore\n{4 * around.Count(t => tiles[t].EndsWith("unexplored"))} ", 90);
		Press(g, "Settler", 90);
		tiles = Tiles(g);
		Assert.DoesNotContain(around, t => tiles[t].EndsWith("unexplored"));
		var site = new[] { cx, cx - 100, cx + 100 }.Select(x => (x, y: cy + 500)).First(t => tiles[t] == "Plains" || tiles[t] == "Forest");
		Build(g, site, "Found city");
		See(g, "Name your new city:", "A city here will yield:");
		Press(g, Q("Cancel"));
		Assert.False(g.Shows("Name your new city:"));
		Build(g, site, "Found city");
		string name = Regex.Match(string.Join("\n", g.Screen), "\"- (.+) -\"").Groups[1].Value;
		Press(g, Q("Found"), 120);
		See(g, "world city " + name);
		g.Do("pause");
		var save = Save(g.DataPath);
		Assert.Equal((2, "0", "True"), (save["Cities"].Split('|').Length, save["settlers"], save["exploredArea"]));
		Build(g, CityAt(g, name), "View City");
		See(g, "Empire waste level: 20% (2 cities)");
		Press(g, Q("Abandon"));
		See(g, @"Abandon your city?\n\nYou will get 1 strife card.");
		Press(g, Q("Ok"), 60);
		Assert.False(g.Shows("world city " + name));
		See(g, Q("20"));
		save = Quit(g);
		Assert.DoesNotContain(name, save["Cities"]);
		Assert.Equal(20, save["Cards"].Split('|').Length);
		Assert.NotEqual("", save["Ruins"]);
	}

	[Fact]
	public void MinesTownsAndTowersAreBuiltOnWorkedLandAndCountDown()
	{
		using var g = NewGame();
		Press(g, Q("Start"));
		var (tiles, worked) = WorkedTiles(g);
		var mountain = worked.First(t => tiles[t] == "Mountains");
		var gems = worked.First(t => tiles[t] == "Gems");
		var land = worked.Where(t => tiles[t] == "Plains" || tiles[t] == "Forest").ToList();
		var sites = new[] { land[0], land[1], mountain, gems };
		Build(g, land[0], "Build town, 30");
		Build(g, land[1], "Build tower, 30");
		Build(g, mountain, "Build mine, 40");
		Build(g, gems, @"Can't build mine\n(need 60");
		See(g, Q("10"));
		Assert.Equal(new[] { "2", "2", "3", null }, sites.Select(t => LabelAt(g, t)));
		Press(g, "Next Week", 90);
		Press(g, "Material influx", 60);
		Build(g, gems, "Build mine, 60");
		Assert.Equal(new[] { "1", "1", "2", "4" }, sites.Select(t => LabelAt(g, t)));
		Press(g, "Next Week", 90);
		Assert.Equal(new[] { null, null, "1", "3" }, sites.Select(t => LabelAt(g, t)));
		g.Do("pause");
		var built = Save(g.DataPath)["Tiles"].Split('|').Where(t => t.Length >= 10 && t[1] != '-').Select(t => t.Substring(1, 3));
		Assert.Equal(new[] { "003", "004", "011", "032" }, built.OrderBy(t => t));
	}

	[Fact]
	public void ArmyDeckEmperorAndPauseWindows()
	{
		using var g = NewGame();
		Press(g, Q("Start"));
		Press(g, "ArmyBtn.png");
		See(g, "Your Army");
		Assert.Equal((2, 12, false), (Count(g, "image War.png"), Count(g, "image HP_Texture.png"), g.Shows("Disband")));
		Press(g, "War.png");
		Press(g, Q("Disband"));
		See(g, "Disband this unit?");
		Press(g, Q("Cancel"));
		Assert.Equal(2, Count(g, "image War.png"));
		Press(g, "War.png");
		Press(g, Q("Disband"));
		Press(g, Q("Ok"));
		Assert.Equal(1, Count(g, "image War.png"));
		Press(g, "DeckBtn.png");
		Assert.False(g.Shows("Your Army"));
		g.Do("drag 160 540 560 540", "frames 30");
		See(g, "Your deck", "Strife card - cannot be played", "(x3)");
		Press(g, Q("Close"));
		Assert.False(g.Shows("Your deck"));
		See(g, Q("1/6"));
		Press(g, "EmperorIcon2.png");
		See(g, "the War Chief", "level 1 - goal: 80 points");
		Press(g, Q("Back"));
		g.Do("key Escape");
		See(g, "Paused");
		Press(g, Q("Resume"));
		Assert.False(g.Shows("Paused"));
		foreach (var (button, shown, close) in new[] { ("Options", "Sound ON", "Back"), ("Help", "1/30:", "Close") })
		{
			Press(g, "panelBG.png");
			Press(g, Q(button));
			See(g, shown);
			Press(g, Q(close));
			See(g, "Next Week");
		}
		Press(g, "panelBG.png");
		Press(g, Q("Main Menu"), 30);
		See(g, "ContinueBtn.png", "NewGameBtn.png");
		Assert.Equal(("1", 2), (Save(g.DataPath)["Turns"], Save(g.DataPath)["PlayerUnits"].Length));
		Press(g, "ContinueBtn.png", 30);
		See(g, "Next Week", Q("1/6"));
		Assert.Equal(0, g.Quit());
	}

	[Fact]
	public void ShamanHutLetsThePlayerPickASpellCard()
	{
		using var g = Grow("", 1, "Shaman's Hut");
		See(g, "Choose one card", "Select card");
		Func<string> centre = () => g.Screen.Where(l => l.StartsWith("card ")).OrderBy(l => -Box(l).w).First();
		string first = centre();
		g.Do("drag 620 590 120 590", "frames 30");
		Assert.NotEqual(first, centre());
		Assert.True(g.Shows("You have none of this card.") || g.Shows("You already have"));
		Press(g, "Select card", 60);
		See(g, Q("20"));
		Assert.False(g.Shows("Choose one card"));
		var save = Quit(g);
		Assert.Equal((20, "0"), (save["Cards"].Split('|').Length, save["gems"]));
		Assert.Contains("+Hut+", save["Cities"]);
	}

	[Fact]
	public void LaterBuildingsWidenTheWorkAreaTrainAnArcherAndRemoveStrife()
	{
		using (var g = Grow("Grounds", 0, "\"Farms"))
		{
			var (cx, cy) = CityAt(g);
			g.Do($"tap {cx + 200} {cy + 100}", "frames 10");
			Assert.True(g.Shows("Build ") || g.Shows("Can't build"));
			Assert.Contains("+Grounds/Farm+Player+farmsCross+", Quit(g)["Cities"]);
		}
		using (var g = Grow("Grounds", 1, Q("Tower")))
		{
			See(g, Q("3/6"));
			Press(g, "ArmyBtn.png");
			See(g, "image Arc.png");
			Assert.Equal(0, g.Quit());
		}
		using (var g = Grow("Grounds/Tower", 2, Q("Keep")))
		{
			See(g, Q("17"));
			var save = Quit(g);
			Assert.Equal((17, "2"), (save["Cards"].Split('|').Length, save["cardsTrashed"]));
		}
	}

	[Fact]
	public void CityWithThreeBuildingsThrowsAFeastOrIsAbandonedForASettlerLeavingRuins()
	{
		using var g = Continue(s => { SetCity(s, 99, "Grounds/Farm/Longhouse"); s["material"] = "200"; });
		Press(g, "Next Week", 90);
		See(g, "Throw feast", "Can't abandon; this is your only city!", @"At maximum\nmaterials");
		Press(g, "At maximum");
		See(g, "Throw feast");
		Press(g, "Throw feast", 60);
		Assert.False(g.Shows("Throw feast"));
		var save = Quit(g);
		Assert.Equal(("2", "200"), (save["victoryPoints"], save["material"]));
		Assert.EndsWith("+1", save["Cities"]);
		using var g2 = Continue(s => { SetCity(s, 99, "Grounds/Farm/Longhouse"); s["Cities"] += "|Stonebridge+0+0+24+0+6+22,17,0++Player+largeCross+0+0"; });
		Press(g2, "Next Week", 90);
		var ruin = CityAt(g2, "Juniper Vale");
		Press(g2, "Abandon city", 60);
		Assert.False(g2.Shows("world city Juniper Vale"));
		g2.Do($"tap {ruin.x} {ruin.y}", "frames 10");
		See(g2, @"Cannot settle\n(ruins)");
		save = Quit(g2);
		Assert.Equal(("1", "22,17,0"), (save["settlers"], save["Cities"].Split('+')[6]));
		Assert.StartsWith("17,17,0", save["Ruins"]);
	}

	[Fact]
	public void ReachingTheGoalIsAVictoryThatLevelsTheEmperorUp()
	{
		using (var g = Continue(s => { SetCity(s, 99, ""); s["victoryPoints"] = "80"; }))
		{
			Press(g, "Next Week", 90);
			See(g, "Expansions");
			Assert.False(g.Shows("Victory"));
			Press(g, "Free explore", 90);
			See(g, "Victory", "During the course of 2 weeks", "80 Victory Points", "graduated to Level 2!");
			Press(g, "Keep Going!");
			Press(g, "Next Week", 90);
			Assert.False(g.Shows("Victory"));
			Assert.Equal("2", Quit(g)["_level"]);
		}
		using (var g = Continue(s => { SetCity(s, 0, ""); s["victoryPoints"] = "80"; }))
		{
			Press(g, "Next Week", 90);
			Press(g, Q("Main Menu"), 30);
			See(g, "ContinueBtn.png");
			Assert.Equal("2", Quit(g)["_level"]);
		}
	}

	[Fact]
	public void LosingTheLastCityInABattleIsADefeat()
	{
		using (var g = NewGame())
		{
			Press(g, Q("Start"));
			bool lost = false;
			string[] steps = { "Free explore", "To Battle", "End Battle", "ArmyPanelBtn3.png", Q("Ok"), "Next Week" };
			for (int i = 0; i < 100 && !g.Shows("You have been defeated!"); i++)
			{
				lost |= g.Shows("City lost");
				string step = steps.FirstOrDefault(t => g.Shows(t));
				if (step == null) g.Do("frames 30"); else Press(g, step, 60);
			}
			Assert.True(lost);
			See(g, "Defeat", "You have been defeated!");
			Press(g, Q("Main Menu"), 30);
			See(g, "NewGameBtn.png");
			Assert.False(g.Shows("ContinueBtn.png"));
			Assert.False(Quit(g).ContainsKey("Cities"));
		}
		using (var g = Continue(s => s["Cities"] = ""))
		{
			See(g, "You have been defeated!");
			Press(g, "Play Again", 30);
			See(g, "Name your starting city:");
			Press(g, Q("Start"));
			See(g, "world city");
			Assert.Single(Quit(g)["Cities"].Split('|'));
		}
	}

	[Fact]
	public void ExploringBuildingAndSettlingAreRefusedWithTheirReasons()
	{
		using var g = Continue(s => { SetCity(s, 99, ""); s["material"] = "20"; s["settlers"] = "1"; });
		Press(g, "CityBtn1.png", 30);
		var (tiles, worked) = WorkedTiles(g);
		var (cx, cy) = CityAt(g);
		Func<int, int, (int, int)[], int> cost = (x, y, cells) =>
			4 * cells.Count(c => !tiles.TryGetValue((x + 100 * c.Item1, y + 100 * c.Item2), out string t) || t.EndsWith("unexplored"));
		int explore = cost(cx, cy + 400, Square);
		Build(g, (cx, cy + 400), $@"Cannot explore\n(need {explore} ");
		Press(g, "Cannot explore");
		See(g, Q("20"));
		Assert.EndsWith("unexplored", Tiles(g)[(cx, cy + 400)]);
		var mountain = worked.First(t => tiles[t] == "Mountains");
		Build(g, mountain, @"Can't build mine\n(need 40 ");
		Build(g, worked.First(t => tiles[t] == "Plains"), @"Can't build structure\n(need 30 ");
		g.Do($"tap {cx - 300} {cy}", "frames 10");
		See(g, @"Cannot settle\n(city nearby)");
		Press(g, "Next Week", 90);
		See(g, "Settler (1)");
		Assert.Single(g.Screen, l => l.Contains("UpgradeBtn1.png disabled"));
		Press(g, "Material influx", 60);
		Build(g, (cx, cy + 400), $@"Explore\n{explore} ", 90);
		tiles = Tiles(g);
		var cross = Square.Concat(new[] { (2, 0), (-2, 0), (0, 2), (0, -2) }).ToArray();
		var sites = new[] { cx - 100, cx, cx + 100 }.Select(x => (x, y: cy + 500)).ToList();
		var land = worked.Where(t => tiles[t] == "Plains" || tiles[t] == "Forest").ToList();
		Build(g, land[0], "Build town, 30");
		Build(g, land[1], "Build tower, 30");
		foreach (var site in sites)
		{
			g.Do($"tap {site.x} {site.y}", "frames 10");
			string reason = tiles[site] == "Mountains" ? "(mountains)" : tiles[site] == "Gems" ? "(gems)" : $"(need {cost(site.x, site.y, cross)} ";
			See(g, @"Cannot settle\n" + reason);
		}
	}

	[Fact]
	public void WeeksWearOutWorkedLandAddGritOrValorEveryTenthAndSendArmiesOnTheirDays()
	{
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
		Press(g, "CityBtn1.png", 30);
		var (cx, cy) = CityAt(g);
		Assert.Equal(("Plains", "Forest"), (Tiles(g)[(cx + 100, cy)], Tiles(g)[(cx + 200, cy)]));
		Press(g, "Next Week", 90);
		Assert.Equal("Plains", Tiles(g)[(cx + 200, cy)]);
		g.Do($"tap {cx + 100} {cy}", "frames 15");
		Assert.Equal(2, Count(g, "text \"0/week\""));
		g.Do("pause");
		var save = Save(g.DataPath);
		Assert.Equal(("9", 19, ""), (save["Turns"], save["Cards"].Split('|').Length, save["Armies"]));
		Press(g, "Next Week", 90);
		See(g, Q("20"));
		save = Quit(g);
		string[] cards = save["Cards"].Split('|');
		Assert.Equal(20, cards.Length);
		Assert.Contains(cards[19].Substring(0, 4), new[] { "0016", "0017" });
		Assert.NotEqual("", save["Armies"]);
	}

	// ---- helpers ----

	static readonly (int, int)[] Square = new[] { -1, 0, 1 }.SelectMany(i => new[] { -1, 0, 1 }.Select(j => (i, j))).ToArray();

	static string Q(string text) => "\"" + text + "\"";

	static int Count(GameProcess g, string text) => g.Screen.Count(l => l.Contains(text));

	static string Shown(GameProcess g) => string.Join("\n", g.Screen.Where(l => !l.StartsWith("world tile")));

	static void See(GameProcess g, params string[] texts)
	{
		foreach (string text in texts)
			Assert.True(g.Shows(text), "not on screen: " + text + "\n" + Shown(g));
	}

	static Dictionary<string, string> Quit(GameProcess g)
	{
		Assert.Equal(0, g.Quit());
		return Save(g.DataPath);
	}

	// New game as the player starts it: New game, Yes (no tutorial), Choose Emperor; the starting city window is up.
	static GameProcess NewGame()
	{
		var g = new GameProcess();
		g.Do("frames 30");
		Press(g, "NewGameBtn.png");
		if (g.Shows("Are you sure"))
			Press(g, Q("Yes"));
		Press(g, "Choose Emperor", 60);
		return g;
	}

	// A started game (new game, Start, quit) that the tests copy and change.
	static readonly Lazy<string> started = new Lazy<string>(() =>
	{
		using var g = NewGame();
		Press(g, Q("Start"));
		return Quit(g) != null ? g.DataPath : null;
	});

	// Continues a copy of the started game with its save changed, written in the save store's format.
	static GameProcess Continue(Action<Dictionary<string, string>> change)
	{
		string dir = GameProcess.NewDataPath();
		var save = Save(started.Value);
		change(save);
		using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "AdvancedPlayerPrefs.dat"))))
		{
			w.Write(save.Count);
			foreach (string text in save.SelectMany(p => new[] { p.Key, p.Value }))
			{
				w.Write(text.Length);
				foreach (char c in text) w.Write((ushort)c);
			}
		}
		var g = new GameProcess(dir);
		g.Do("frames 30");
		Press(g, "ContinueBtn.png", 30);
		return g;
	}

	// Sets the started game's city's stored food and buildings ("Grounds/Tower").
	static void SetCity(Dictionary<string, string> save, int food, string upgrades)
	{
		string[] city = save["Cities"].Split('+');
		(city[2], city[7]) = (food.ToString(), upgrades);
		save["Cities"] = string.Join("+", city);
	}

	// Continues a game whose city grows next week, with the given buildings and gems, and picks a building.
	static GameProcess Grow(string upgrades, int gems, string building)
	{
		var g = Continue(s => { SetCity(s, 99, upgrades); s["gems"] = gems.ToString(); });
		Press(g, "Next Week", 90);
		Press(g, "Expansions");
		Press(g, building, 90);
		return g;
	}

	// Taps the button whose line holds the text (or that lies under such a text's start), at a point of it that no other
	// enabled button at its depth or nearer covers.
	static void Press(GameProcess g, string text, int frames = 10)
	{
		var buttons = g.Screen.Where(l => l.StartsWith("button")).ToList();
		var t = Box(g.Screen.FirstOrDefault(l => l.StartsWith("text") && l.Contains(text)) ?? "(0,0 0x0)");
		string line = buttons.FirstOrDefault(l => l.Contains(text)) ?? buttons.Where(l => Inside(Box(l), t.x + Math.Min(t.w / 2, 20), t.y + t.h / 2)).OrderBy(Depth).FirstOrDefault();
		Assert.True(line != null, "no button " + text + "\n" + Shown(g));
		var r = Box(line);
		var above = buttons.Where(l => l != line && !l.EndsWith("disabled") && Depth(l) <= Depth(line)).Select(Box).ToList();
		var points = Enumerable.Range(0, r.h / 6).SelectMany(j => Enumerable.Range(0, r.w / 6).Select(i => (x: Math.Max(r.x, 0) + 3 + 6 * i, y: Math.Max(r.y, 0) + 3 + 6 * j)));
		var p = points.Where(q => !above.Any(o => Inside(o, q.x, q.y))).DefaultIfEmpty((x: r.x + r.w / 2, y: r.y + r.h / 2)).First();
		g.Do($"tap {p.x} {p.y}", "frames " + frames);
	}

	// Selects the tile (unless a button, such as its own when it is selected, covers it) and presses the button.
	static void Build(GameProcess g, (int x, int y) tile, string button, int frames = 10)
	{
		if (!g.Screen.Any(l => l.StartsWith("button") && !l.EndsWith("disabled") && Inside(Box(l), tile.x, tile.y)))
			g.Do($"tap {tile.x} {tile.y}", "frames 10");
		Press(g, button, frames);
	}

	// The text drawn over a point, e.g. a construction countdown over its tile.
	static string LabelAt(GameProcess g, (int x, int y) p) =>
		g.Screen.Where(l => l.StartsWith("text") && Inside(Box(l), p.x, p.y)).Select(l => Regex.Match(l, "text \"(.*)\"").Groups[1].Value).FirstOrDefault();

	static (int x, int y, int w, int h) Box(string line)
	{
		var n = Regex.Match(line, @"\((-?\d+),(-?\d+) (-?\d+)x(-?\d+)\)").Groups.Values.Skip(1).Select(v => int.Parse(v.Value)).ToArray();
		return (n[0], n[1], n[2], n[3]);
	}

	static bool Inside((int x, int y, int w, int h) o, int x, int y) => x >= o.x && x < o.x + o.w && y >= o.y && y < o.y + o.h;

	static float Depth(string line) => float.Parse(Regex.Match(line, @"depth (-?[\d.]+)").Groups[1].Value);

	// Screen position → terrain ("Plains", "Forest unexplored", ...) of the world tiles on screen.
	static Dictionary<(int x, int y), string> Tiles(GameProcess g) => g.Screen.Select(l => Regex.Match(l, @"^world tile (.+) at \((-?\d+),(-?\d+)\)"))
		.Where(m => m.Success).ToDictionary(m => (int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)), m => m.Groups[1].Value);

	// The tiles on screen and the positions of the tiles the (first) city works.
	static (Dictionary<(int x, int y), string>, List<(int x, int y)>) WorkedTiles(GameProcess g)
	{
		var (cx, cy) = CityAt(g);
		return (Tiles(g), Worked.Select(o => (cx + 100 * o.Item1, cy + 100 * o.Item2)).ToList());
	}

	static (int x, int y) CityAt(GameProcess g, string name = "")
	{
		var m = g.Screen.Select(l => Regex.Match(l, @"^world city " + Regex.Escape(name) + @".* at \((-?\d+),(-?\d+)\)")).First(m => m.Success);
		return (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
	}

	// The save store's file: entry count, then each key and value as length and UTF-16 units.
	static Dictionary<string, string> Save(string dir)
	{
		var save = new Dictionary<string, string>();
		using var r = new BinaryReader(File.OpenRead(Path.Combine(dir, "AdvancedPlayerPrefs.dat")));
		Func<string> read = () => new string(Enumerable.Range(0, r.ReadInt32()).Select(i => (char)r.ReadUInt16()).ToArray());
		for (int n = r.ReadInt32(); n > 0; n--)
			save[read()] = read();
		return save;
	}
}
