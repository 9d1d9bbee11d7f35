// Saving and continuing, played through the start: a map left by Main Menu, by pause and by quitting, and a
// battle left midway, continued in a new run on the same data folder; settings kept over a new game; a
// half-written save.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class SaveTests
{
	[Fact]
	public void MapLeftByMainMenuIsContinuedAsItWasLeft()
	{
		var (dir, left) = leftByMenu.Value;
		using var g = GameProcess.Continue(GameProcess.CopyData(dir), 90);
		Assert.Equal(left, g.Screen);
	}

	[Fact]
	public void MapLeftByPauseIsContinuedWithItsAttackAndArmies()
	{
		List<string> left;
		string dir;
		using (var g = GameProcess.NewGame(true))
		{
			// The far nest's army comes into the narrow view in the fifth week.
			for (int i = 0; i < 3; i++) g.NextWeek();
			g.Do("tap 60 440", "frames 30");
			g.Press("Launch Attack", 60);
			g.NextWeek();
			g.NextWeek();
			left = g.Do("tap 360 640", "frames 30");
			Assert.True(g.Shows("AttackIndicator.png") && g.Shows("world army"));
			g.Do("pause");
			dir = g.DataPath;
		}
		using var h = GameProcess.Continue(dir);
		Assert.Equal(left, h.Screen);
	}

	[Fact]
	public void MapLeftByQuittingIsContinuedWithItsBuildingsAndExploredLand()
	{
		List<string> left;
		string dir;
		using (var g = GameProcess.NewGame(true))
		{
			g.NextWeek();
			g.Do("tap 260 740", "frames 30");
			g.Press("Build mine");
			g.Do("tap 560 640", "frames 30");
			g.Press("Build town");
			g.Do("tap 360 1040", "frames 30");
			g.Press("Explore", 120);
			left = g.Do("tap 360 640", "frames 30");
			Assert.Equal(0, g.Quit());
			dir = g.DataPath;
		}
		using var h = GameProcess.Continue(dir);
		Assert.Equal(left, h.Screen);
		Assert.Equal(0, h.Quit());
	}

	[Fact]
	public void BattleLeftMidwayIsContinuedWithItsUnitsCardsAndZoom()
	{
		List<string> left;
		string dir;
		using (var g = GameProcess.NewGame(true))
		{
			g.NextWeek();
			g.Do("tap 60 440", "frames 30");
			g.Press("Launch Attack", 60);
			for (int i = 0; i < 3; i++) g.NextWeek();
			g.Press("To Battle", 150);
			g.Press("ArmyPanelBtn3.png", 300);
			g.Press("ZoomBtn.png", 150);
			left = Battle(g.Screen);
			g.Press("panelBG.png");
			g.Press("Main Menu", 60);
			// The player's base was hit before it was left: its bar shows the saved hit points.
			dir = GameProcess.CopyData(g.DataPath, s => s["combat"] = s["combat"].Replace("+8+11+", "+5+11+"));
		}
		using var h = GameProcess.Continue(dir);
		Assert.Equal(left.Select(l => l.Replace("end zone hp 8 ", "end zone hp 5 ")), Battle(h.Screen));
		Assert.Equal("False", GameProcess.ReadSave(dir)["battleZoom"]);
	}

	[Fact]
	public void SettingsAndAchievementsCarryOverAndANewGameClearsTheSaveButNotThem()
	{
		string dir = GameProcess.CopyData(leftByMenu.Value.dir, won => won["achievements"] = won["achievements"].Replace("achievement_tactician=False", "achievement_tactician=True"));
		using (var g = new GameProcess(dir))
		{
			g.Do("frames 90");
			g.Press("OptionsBtn.png", 60);
			g.Press("Soundbutton.png");
			g.Press("MusicButton.png");
			g.Tap("\"High\"");
			g.Press("\"Back\"", 60);
			Assert.Equal(0, g.Quit());
		}
		using (var h = new GameProcess(dir))
		{
			h.Do("frames 90");
			h.Press("NewGameBtn.png");
			Assert.True(h.Shows("delete your previous save"));
			h.Press("\"Yes\"", 60);
			Assert.True(h.Shows("Choose Emperor"));
		}
		var save = GameProcess.ReadSave(dir);
		Assert.False(save.ContainsKey("Tiles") || save.ContainsKey("Cities"));
		Assert.Contains("achievement_tactician=True", save["achievements"]);
		using var k = new GameProcess(dir);
		k.Do("frames 90");
		k.Press("OptionsBtn.png", 60);
		Assert.True(k.Shows("Sound OFF") && k.Shows("Music OFF") && k.Shows("\"Low\""));
	}

	// A tile record cut short leaves the rest of the map as water.
	[Fact]
	public void HalfWrittenSaveIsContinuedWithoutAnException()
	{
		string dir = GameProcess.CopyData(leftByMenu.Value.dir);
		var save = GameProcess.ReadSave(dir);
		Assert.DoesNotContain(leftByMenu.Value.left, l => l.StartsWith("world tile Water"));
		save["Tiles"] = save["Tiles"].Substring(0, save["Tiles"].Length / 2 + 5);
		GameProcess.WriteSave(dir, save);
		using var g = GameProcess.Continue(dir, 90);
		Assert.True(g.Shows("world city") && g.Shows("world tile Water") && g.Shows("Next Week"));
		Assert.Equal(0, g.Quit());
	}

	// A game in its second week (the city's first upgrade taken), its city selected, left by the pause window's
	// Main Menu; with the screen it showed.
	static readonly Lazy<(string dir, List<string> left)> leftByMenu = new Lazy<(string, List<string>)>(() =>
	{
		using var g = GameProcess.NewGame(true);
		g.NextWeek();
		var left = g.Do("tap 360 640", "frames 30");
		g.Press("panelBG.png");
		g.Press("Main Menu", 60);
		Assert.True(g.Shows("ContinueBtn.png"));
		return (g.DataPath, left);
	});

	// The battle's units, end zones and hand cards as placed on screen, and the labels' texts.
	static List<string> Battle(List<string> screen)
	{
		return screen.Where(l => l.StartsWith("card") || l.StartsWith("world") && !l.StartsWith("world tile")).Concat(screen.Where(l => l.StartsWith("text")).Select(l => l.Substring(l.IndexOf(" text ")))).ToList();
	}
}
