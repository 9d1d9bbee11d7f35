// The world map jobs, played through the start: the starting city, weeks, exploring and founding, building,
// the city and its upgrades, the army, deck, emperor and pause windows, victory and defeat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class WorldMapTests
{
	[Fact]
	public void StartingCityIsNamedAndTheHudShowsTheEmpire()
	{
		using var g = NewGame();
		Assert.True(g.Shows("Starting city") && g.Shows("Name your starting city:"));
		string name = Regex.Match(string.Join("\n", g.Screen), "\"- (.+) -\"").Groups[1].Value;
		Press(g, "\"Start\"");
		Assert.True(g.Shows("world city " + name));
		foreach (string label in new[] { "\"110\"", "\"2/6\"", "\"19\"", "panelBG.png", "EmperorIcon2.png", "CityBtn1.png", "CityBtn2.png", "Next Week" })
			Assert.True(g.Shows(label), label);
		var city = CityAt(g, name);
		var forest = Tiles(g).First(t => t.Value == "Forest").Key;
		g.Do($"tap {forest.x} {forest.y}", "frames 15");
		Assert.True(g.Shows("\"5/week\"") && g.Shows("\"0/week\""));
		g.Do($"tap {city.x} {city.y}", "frames 15");
		Assert.True(g.Shows("\"2/week\"") && g.Shows("View City"));
		Assert.Equal(0, g.Quit());
		var save = Save(g.DataPath);
		Assert.StartsWith(name + "+", save["Cities"]);
		Assert.Equal("1", save["Turns"]);
	}

	[Fact]
	public void NextWeekGathersGrowsTheCityAndItsFirstBuildingTrainsAWarrior()
	{
		using var g = NewGame();
		Press(g, "\"Start\"");
		var city = CityAt(g);
		g.Do($"tap {city.x} {city.y}", "frames 15");
		Press(g, "View City");
		int income = int.Parse(Regex.Match(string.Join("\n", g.Screen), @"City material income: (\d+)").Groups[1].Value);
		Press(g, "\"Cancel\"");
		Assert.False(g.Shows("text \"2\""));
		Press(g, "Next Week", 90);
		Assert.True(g.Shows("Expansions") && g.Shows("Free explore") && g.Shows("Settler") && g.Shows("Material influx"));
		Assert.True(g.Shows($"\"{110 + income}\""));
		Press(g, "Expansions");
		Assert.True(g.Shows("Choose building") && g.Shows("Training Grounds") && g.Shows("Shaman's Hut"));
		Assert.Contains(g.Screen, l => l.Contains("UpgradeBtn2.png disabled"));
		Press(g, "\"Back\"");
		Press(g, "Expansions");
		Press(g, "UpgradeBtn2.png", 90);
		Assert.True(g.Shows("\"3/6\"") && g.Shows($"\"{90 + income}\"") && g.Shows("text \"2\""));
		Assert.Equal(0, g.Quit());
		var save = Save(g.DataPath);
		Assert.Equal("2", save["Turns"]);
		Assert.Equal(3, save["PlayerUnits"].Length / 2);
		Assert.Contains("+Grounds+", save["Cities"]);
	}

	[Fact]
	public void ExploringRevealsLandAndASettlerFoundsASecondCityThatCanBeAbandoned()
	{
		using var g = NewGame();
		Press(g, "\"Start\"");
		var (cx, cy) = CityAt(g);
		var tiles = Tiles(g);
		var around = new[] { -100, 0, 100 }.SelectMany(dx => new[] { -100, 0, 100 }.Select(dy => (cx + 400 + dx, cy + dy))).ToList();
		int cost = 4 * around.Count(t => tiles[t].EndsWith("unexplored"));
		g.Do($"tap {cx + 400} {cy}", "frames 15");
		Press(g, $"Explore\\n{cost}", 90);
		Press(g, "Settler", 90);
		tiles = Tiles(g);
		Assert.DoesNotContain(around, t => tiles[t].EndsWith("unexplored"));
		var site = new[] { cy, cy - 100, cy + 100 }.Select(y => (x: cx + 500, y)).First(t => tiles[t] == "Plains" || tiles[t] == "Forest");
		g.Do($"tap {site.x} {site.y}", "frames 15");
		Press(g, "Found city");
		Assert.True(g.Shows("Name your new city:") && g.Shows("A city here will yield:"));
		Press(g, "\"Cancel\"");
		Assert.False(g.Shows("Name your new city:"));
		Press(g, "Found city");
		string name = Regex.Match(string.Join("\n", g.Screen), "\"- (.+) -\"").Groups[1].Value;
		Press(g, "\"Found\"", 120);
		Assert.True(g.Shows("world city " + name));
		g.Do("pause");
		var save = Save(g.DataPath);
		Assert.Contains(name + "+", save["Cities"]);
		Assert.Equal("0", save["settlers"]);
		Assert.Equal("True", save["exploredArea"]);

		var (nx, ny) = CityAt(g, name);
		g.Do($"tap {nx} {ny}", "frames 15");
		Press(g, "View City");
		Assert.True(g.Shows("Empire waste level: 20% (2 cities)"));
		Press(g, "\"Abandon\"");
		Assert.True(g.Shows("Abandon your city?\\n\\nYou will get 1 strife card."));
		Press(g, "\"Ok\"", 60);
		Assert.False(g.Shows("world city " + name));
		Assert.True(g.Shows("\"20\""));
		Assert.Equal(0, g.Quit());
		save = Save(g.DataPath);
		Assert.DoesNotContain(name, save["Cities"]);
		Assert.Equal(20, save["Cards"].Split('|').Length);
		Assert.NotEqual("", save["Ruins"]);
	}

	[Fact]
	public void MinesTownsAndTowersAreBuiltOnWorkedLandAndCountDown()
	{
		using var g = NewGame();
		Press(g, "\"Start\"");
		var (cx, cy) = CityAt(g);
		var tiles = Tiles(g);
		var worked = new[] { (0, 1), (0, -1), (1, 0), (-1, 0), (1, 1), (1, -1), (-1, 1), (-1, -1), (0, 2), (0, -2), (2, 0), (-2, 0) }
			.Select(o => (x: cx + 100 * o.Item1, y: cy + 100 * o.Item2)).ToList();
		var mountain = worked.First(t => tiles[t] == "Mountains");
		var gems = worked.First(t => tiles[t] == "Gems");
		var land = worked.Where(t => tiles[t] == "Plains" || tiles[t] == "Forest").ToList();
		Build(g, land[0], "Build town, 30");
		Build(g, land[1], "Build tower, 30");
		Build(g, mountain, "Build mine, 40");
		Build(g, gems, "Can't build mine\\n(need 60");
		Assert.True(g.Shows("\"10\""));
		Assert.Equal(new[] { "2", "2", "3", null }, new[] { land[0], land[1], mountain, gems }.Select(t => LabelAt(g, t)));
		Press(g, "Next Week", 90);
		Press(g, "Material influx", 60);
		Build(g, gems, "Build mine, 60");
		Assert.Equal(new[] { "1", "1", "2", "4" }, new[] { land[0], land[1], mountain, gems }.Select(t => LabelAt(g, t)));
		Press(g, "Next Week", 90);
		Assert.Equal(new[] { null, null, "1", "3" }, new[] { land[0], land[1], mountain, gems }.Select(t => LabelAt(g, t)));
		g.Do("pause");
		var built = Save(g.DataPath)["Tiles"].Split('|').Where(t => t.Length >= 10).Select(t => t.Substring(1, 3)).Where(t => t != "-10").OrderBy(t => t);
		Assert.Equal(new[] { "003", "004", "011", "032" }, built);
	}

	[Fact]
	public void CityBarOpensTheCityWindowWhichRefusesToAbandonTheOnlyCityAndTheNestBarFindsANest()
	{
		using var g = NewGame();
		Press(g, "\"Start\"");
		Press(g, "CityBtn1.png", 30);
		Assert.True(g.Shows("View City") && !g.Shows("City food income"));
		Press(g, "CityBtn1.png", 30);
		foreach (string text in new[] { "City food income: ", "Empire waste level: none", "Upgrade in approx. 1 week", "City material income: ", "Tier 1:\\nNo upgrade" })
			Assert.True(g.Shows(text), text);
		Press(g, "\"Abandon\"");
		Assert.True(g.Shows("You cannot abandon this city;\\nit is your only city."));
		Press(g, "\"Ok\"", 30);
		Assert.False(g.Shows("You cannot abandon"));
		Assert.True(g.Shows("world city") && g.Shows("Next Week"));
		Press(g, "CityBtn2.png", 30);
		Assert.True(g.Shows("world nest at (640,360)") && g.Shows("Launch Attack"));
		Assert.Equal(0, g.Quit());
		Assert.Single(Save(g.DataPath)["Cities"].Split('|'));
	}

	[Fact]
	public void ArmyWindowDisbandsAMarkedUnitAndDeckWindowCountsTheCards()
	{
		using var g = NewGame();
		Press(g, "\"Start\"");
		Press(g, "ArmyBtn.png");
		Assert.True(g.Shows("Your Army") && !g.Shows("Disband"));
		Assert.Equal(2, g.Screen.Count(l => l.Contains("image War.png")));
		Assert.Equal(12, g.Screen.Count(l => l.Contains("image HP_Texture.png")));
		Press(g, "War.png");
		Press(g, "\"Disband\"");
		Assert.True(g.Shows("Disband this unit?"));
		Press(g, "\"Cancel\"");
		Assert.Equal(2, g.Screen.Count(l => l.Contains("image War.png")));
		Press(g, "War.png");
		Press(g, "\"Disband\"");
		Press(g, "\"Ok\"");
		Assert.Single(g.Screen, l => l.Contains("image War.png"));
		Press(g, "DeckBtn.png");
		Assert.False(g.Shows("Your Army"));
		Assert.True(g.Shows("Your deck") && g.Shows("Strife card - cannot be played") && g.Shows("(x3)"));
		Press(g, "\"Close\"");
		Assert.False(g.Shows("Your deck"));
		Assert.True(g.Shows("\"1/6\""));
		Assert.Equal(0, g.Quit());
		Assert.Equal(1, Save(g.DataPath)["PlayerUnits"].Length / 2);
	}

	[Fact]
	public void EmperorViewAndPauseWindowWithItsOptionsHelpAndMainMenu()
	{
		using var g = NewGame();
		Press(g, "\"Start\"");
		Press(g, "EmperorIcon2.png");
		Assert.True(g.Shows("the War Chief") && g.Shows("level 1 - goal: 80 points") && !g.Shows("Next Week"));
		Press(g, "\"Back\"");
		Assert.True(g.Shows("Next Week") && !g.Shows("the War Chief"));
		g.Do("key Escape");
		Assert.True(g.Shows("Paused"));
		Press(g, "\"Resume\"");
		Assert.False(g.Shows("Paused"));
		Press(g, "panelBG.png");
		Press(g, "\"Options\"");
		Assert.True(g.Shows("Sound ON"));
		Press(g, "\"Back\"");
		Press(g, "panelBG.png");
		Press(g, "\"Help\"");
		Assert.True(g.Shows("1/30:"));
		Press(g, "\"Close\"");
		Press(g, "panelBG.png");
		Press(g, "\"Main Menu\"", 30);
		Assert.True(g.Shows("ContinueBtn.png") && g.Shows("NewGameBtn.png"));
		Assert.Equal("1", Save(g.DataPath)["Turns"]);
		Press(g, "ContinueBtn.png", 30);
		Assert.True(g.Shows("Next Week"));
		Assert.Equal(0, g.Quit());
	}

	// ---- helpers ----

	// New game as the player starts it: New game, Yes (no tutorial), Choose Emperor; the starting city window is up.
	static GameProcess NewGame()
	{
		var g = new GameProcess();
		g.Do("frames 30");
		Press(g, "NewGameBtn.png");
		if (g.Shows("Are you sure"))
			Press(g, "\"Yes\"");
		Press(g, "Choose Emperor", 60);
		return g;
	}

	// Taps the button whose line holds the text (or under the text that holds it), at a point of it that no
	// other enabled button at its depth or nearer covers.
	static List<string> Press(GameProcess g, string text, int frames = 10)
	{
		var buttons = g.Screen.Where(l => l.StartsWith("button")).ToList();
		string line = buttons.FirstOrDefault(l => l.Contains(text));
		string label = g.Screen.FirstOrDefault(l => l.StartsWith("text") && l.Contains(text));
		if (line == null && label != null)
		{
			var t = Box(label);
			line = buttons.Where(l => Inside(Box(l), t.x + t.w / 2, t.y + t.h / 2)).OrderBy(Depth).FirstOrDefault();
		}
		Assert.True(line != null, "no button " + text + "\n" + string.Join("\n", g.Screen));
		var r = Box(line);
		var above = buttons.Where(l => l != line && !l.EndsWith("disabled") && Depth(l) <= Depth(line)).Select(Box).ToList();
		for (int y = Math.Max(r.y, 0) + 3; y < r.y + r.h; y += 6)
			for (int x = Math.Max(r.x, 0) + 3; x < r.x + r.w; x += 6)
				if (!above.Any(o => Inside(o, x, y)))
					return g.Do($"tap {x} {y}", "frames " + frames);
		return g.Do($"tap {r.x + r.w / 2} {r.y + r.h / 2}", "frames " + frames);
	}

	// Selects the tile (unless its own action button already covers it, as when it is selected) and presses the button.
	static void Build(GameProcess g, (int x, int y) tile, string button)
	{
		if (!g.Screen.Any(l => l.StartsWith("button") && !l.EndsWith("disabled") && Inside(Box(l), tile.x, tile.y)))
			g.Do($"tap {tile.x} {tile.y}", "frames 10");
		Press(g, button);
	}

	// The text drawn over a point, e.g. a construction countdown over its tile.
	static string LabelAt(GameProcess g, (int x, int y) p)
	{
		string line = g.Screen.FirstOrDefault(l => l.StartsWith("text") && Inside(Box(l), p.x, p.y));
		return line == null ? null : Regex.Match(line, "text \"(.*)\"").Groups[1].Value;
	}

	static bool Inside((int x, int y, int w, int h) o, int x, int y) { return x >= o.x && x < o.x + o.w && y >= o.y && y < o.y + o.h; }

	static (int x, int y, int w, int h) Box(string line)
	{
		var m = Regex.Match(line, @"\((-?\d+),(-?\d+) (-?\d+)x(-?\d+)\)");
		return (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value));
	}

	static float Depth(string line) { return float.Parse(Regex.Match(line, @"depth (-?[\d.]+)").Groups[1].Value); }

	// Screen position → terrain ("Plains", "Forest unexplored", ...) of the world tiles on screen.
	static Dictionary<(int x, int y), string> Tiles(GameProcess g)
	{
		return g.Screen.Select(l => Regex.Match(l, @"^world tile (.+) at \((-?\d+),(-?\d+)\)")).Where(m => m.Success)
			.ToDictionary(m => (int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)), m => m.Groups[1].Value);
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
		for (int n = r.ReadInt32(); n > 0; n--)
			save[Read(r)] = Read(r);
		return save;
	}

	static string Read(BinaryReader r)
	{
		var c = new char[r.ReadInt32()];
		for (int i = 0; i < c.Length; i++) c[i] = (char)r.ReadUInt16();
		return new string(c);
	}
}
