// Saving and continuing, played through the start: a map left by Main Menu, by pause and by quitting, and a
// battle left midway, continued in a new run on the same data folder; settings kept over a new game; a save of
// another version and a half-written save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class SaveTests
{
	[Fact]
	public void MapLeftByMainMenuIsContinuedAsItWasLeft()
	{
		var (dir, left) = leftByMenu.Value;
		using var g = new GameProcess(Copy(dir));
		g.Do("frames 90");
		Press(g, "ContinueBtn.png", 90);
		Assert.Equal(left, g.Screen);
	}

	[Fact]
	public void MapLeftByPauseIsContinuedWithItsAttackAndArmies()
	{
		List<string> left;
		string dir;
		using (var g = NewGame())
		{
			// The far nest's army comes into the narrow view in the fifth week.
			for (int i = 0; i < 3; i++) NextWeek(g);
			g.Do("tap 60 440", "frames 30");
			Press(g, "Launch Attack", 60);
			NextWeek(g);
			NextWeek(g);
			left = g.Do("tap 360 640", "frames 30");
			Assert.True(g.Shows("AttackIndicator.png") && g.Shows("world army"));
			g.Do("pause");
			dir = g.DataPath;
		}
		using var h = Continue(dir);
		Assert.Equal(left, h.Screen);
	}

	[Fact]
	public void MapLeftByQuittingIsContinuedWithItsBuildingsAndExploredLand()
	{
		List<string> left;
		string dir;
		using (var g = NewGame())
		{
			NextWeek(g);
			g.Do("tap 260 740", "frames 30");
			Press(g, "Build mine");
			g.Do("tap 560 640", "frames 30");
			Press(g, "Build town");
			g.Do("tap 360 1040", "frames 30");
			Press(g, "Explore", 120);
			left = g.Do("tap 360 640", "frames 30");
			Assert.Equal(0, g.Quit());
			dir = g.DataPath;
		}
		using var h = Continue(dir);
		Assert.Equal(left, h.Screen);
		Assert.Equal(0, h.Quit());
	}

	[Fact]
	public void BattleLeftMidwayIsContinuedWithItsUnitsCardsAndZoom()
	{
		List<string> left;
		string dir;
		using (var g = NewGame())
		{
			NextWeek(g);
			g.Do("tap 60 440", "frames 30");
			Press(g, "Launch Attack", 60);
			for (int i = 0; i < 3; i++) NextWeek(g);
			Press(g, "To Battle", 150);
			Press(g, "ArmyPanelBtn3.png", 300);
			Press(g, "ZoomBtn.png", 150);
			left = Battle(g.Screen);
			Press(g, "panelBG.png");
			Press(g, "Main Menu", 60);
			dir = g.DataPath;
		}
		using var h = Continue(dir);
		Assert.Equal(left, Battle(h.Screen));
		Assert.Equal("False", Save(dir)["battleZoom"]);
	}

	[Fact]
	public void SettingsAndAchievementsCarryOverAndANewGameClearsTheSaveButNotThem()
	{
		string dir = Copy(leftByMenu.Value.dir);
		var won = Save(dir);
		won["achievements"] = won["achievements"].Replace("achievement_tactician=False", "achievement_tactician=True");
		Write(dir, won, null);
		using (var g = new GameProcess(dir))
		{
			g.Do("frames 90");
			Press(g, "OptionsBtn.png", 60);
			Press(g, "Soundbutton.png");
			Press(g, "MusicButton.png");
			g.Tap("\"High\"");
			Press(g, "\"Back\"", 60);
			Assert.Equal(0, g.Quit());
		}
		using var h = new GameProcess(dir);
		h.Do("frames 90");
		Press(h, "OptionsBtn.png", 60);
		Assert.True(h.Shows("Sound OFF") && h.Shows("Music OFF") && h.Shows("\"Low\""));
		Press(h, "\"Back\"", 60);
		Press(h, "NewGameBtn.png");
		Assert.True(h.Shows("delete your previous save"));
		Press(h, "\"Yes\"", 60);
		Assert.True(h.Shows("Choose Emperor"));
		var save = Save(dir);
		Assert.False(save.ContainsKey("Tiles") || save.ContainsKey("Cities"));
		Assert.Equal(("False", "False", "0"), (save["SoundOn"], save["MusicOn"], save["Quality"]));
		Assert.Contains("achievement_tactician=True", save["achievements"]);
	}

	[Fact]
	public void SaveOfAnotherVersionHidesContinueAndIsWiped()
	{
		string dir = Copy(leftByMenu.Value.dir);
		var save = Save(dir);
		save["saveVersion"] = "3";
		Write(dir, save, null);
		using var g = new GameProcess(dir);
		g.Do("frames 90");
		Assert.False(g.Shows("ContinueBtn.png"));
		save = Save(dir);
		Assert.False(save.ContainsKey("Tiles") || save.ContainsKey("Turns"));
		Assert.Equal(("4", "True"), (save["saveVersion"], save["tutorialPlayed"]));
	}

	// A tile record cut short leaves the rest of the map as water; a record cut short at the end of the file
	// (the program stopped while writing) is dropped.
	[Fact]
	public void HalfWrittenSaveIsContinuedWithoutAnException()
	{
		string dir = Copy(leftByMenu.Value.dir);
		var save = Save(dir);
		Assert.DoesNotContain(leftByMenu.Value.left, l => l.StartsWith("world tile Water"));
		save["Tiles"] = save["Tiles"].Substring(0, save["Tiles"].Length / 2 + 5);
		Write(dir, save, "Cards");
		using var g = new GameProcess(dir);
		g.Do("frames 90");
		Press(g, "ContinueBtn.png", 90);
		Assert.True(g.Shows("world city") && g.Shows("world tile Water") && g.Shows("Next Week"));
		Assert.Equal(0, g.Quit());
	}

	// A game in its second week (the city's first upgrade taken), its city selected, left by the pause window's
	// Main Menu; with the screen it showed.
	static readonly Lazy<(string dir, List<string> left)> leftByMenu = new Lazy<(string, List<string>)>(() =>
	{
		using var g = NewGame();
		NextWeek(g);
		var left = g.Do("tap 360 640", "frames 30");
		Press(g, "panelBG.png");
		Press(g, "Main Menu", 60);
		Assert.True(g.Shows("ContinueBtn.png"));
		return (g.DataPath, left);
	});

	static GameProcess NewGame()
	{
		var g = new GameProcess();
		g.Do("frames 90");
		Press(g, "NewGameBtn.png");
		Press(g, "\"Yes\"", 60);
		Press(g, "Choose Emperor", 90);
		Press(g, "\"Start\"", 90);
		return g;
	}

	// Next Week, taking the material (or at the cap a settler) when the city grows.
	static void NextWeek(GameProcess g)
	{
		Press(g, "Next Week", 150);
		if (g.Shows("Material influx"))
			Press(g, "Material influx", 60);
		else if (g.Shows("At maximum"))
			g.Tap("\"Settler\"", 60);
	}

	static GameProcess Continue(string dir)
	{
		var g = new GameProcess(dir);
		g.Do("frames 90");
		Press(g, "ContinueBtn.png", 150);
		return g;
	}

	// The battle's units, end zones and hand cards as placed on screen, and the labels' texts.
	static List<string> Battle(List<string> screen)
	{
		return screen.Where(l => l.StartsWith("card") || l.StartsWith("world") && !l.StartsWith("world tile")).Concat(screen.Where(l => l.StartsWith("text")).Select(l => l.Substring(l.IndexOf(" text ")))).ToList();
	}

	// Taps the button whose line holds the text, at a point of it that no other button covers.
	static void Press(GameProcess g, string text, int frames = 30)
	{
		var boxes = g.Screen.Where(l => l.StartsWith("button") && !l.EndsWith("disabled")).ToList();
		string line = boxes.FirstOrDefault(l => l.Contains(text));
		Assert.True(line != null, "no button " + text + "\n" + string.Join("\n", g.Screen));
		int[] b = Box(line);
		for (int y = b[1] + 2; y < b[1] + b[3]; y += 4)
			for (int x = b[0] + 2; x < b[0] + b[2]; x += 4)
				if (boxes.All(o => o == line || !Inside(Box(o), x, y)))
				{
					g.Do($"tap {x} {y}", "frames " + frames);
					return;
				}
		g.Tap(text, frames);
	}

	static int[] Box(string line)
	{
		return Regex.Match(line, @"\((-?\d+),(-?\d+) (\d+)x(\d+)\)").Groups.Cast<Group>().Skip(1).Select(m => int.Parse(m.Value)).ToArray();
	}

	static bool Inside(int[] b, int x, int y) { return x >= b[0] && y >= b[1] && x < b[0] + b[2] && y < b[1] + b[3]; }

	static string Copy(string dir)
	{
		string copy = GameProcess.NewDataPath();
		foreach (string file in Directory.GetFiles(dir))
			File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
		return copy;
	}

	// The save store's file: the entry count, then each key and value as a length and UTF-16 units.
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

	// Writes the save; with halfKey, one more entry follows, that key's value cut off halfway.
	static void Write(string dir, Dictionary<string, string> save, string halfKey)
	{
		using var w = new BinaryWriter(File.Create(Path.Combine(dir, "AdvancedPlayerPrefs.dat")));
		w.Write(save.Count + (halfKey == null ? 0 : 1));
		var texts = save.SelectMany(p => new[] { p.Key, p.Value }).ToList();
		if (halfKey != null) texts.AddRange(new[] { halfKey, save[halfKey] });
		for (int i = 0; i < texts.Count; i++)
		{
			bool half = halfKey != null && i == texts.Count - 1;
			w.Write(texts[i].Length);
			foreach (char c in half ? texts[i].Substring(0, texts[i].Length / 2) : texts[i]) w.Write((ushort)c);
		}
	}
}
