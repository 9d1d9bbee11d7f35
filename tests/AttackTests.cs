// The world map's attacks and monster armies, played through the start: orders against a nest and their
// countdown to the battle, cancelling, refusals without units, a spawned army marching on the city.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class AttackTests
{
	[Fact]
	public void AnOrderCountsDownWeekByWeekToTheBattlePromptAndToBattleStartsTheCombat()
	{
		using var g = GameProcess.NewGame(true);
		string city = CityName(g);
		int weeks = OrderAgainstNest(g);
		Assert.True(weeks >= 2, "a nest next to the city");
		Assert.True(g.Shows("Cancel attack"));
		Assert.Equal(weeks.ToString(), Marker(g));
		g.Do("pause");
		Assert.Equal(new[] { "0", "0", weeks.ToString(), "0" }, GameProcess.ReadSave(g.DataPath)["attacks"].Split('=').Where((f, i) => i % 2 == 0 || i == 5));
		for (int left = weeks - 1; left > 0; left--) {
			g.NextWeek();
			Assert.Equal(left.ToString(), Marker(g));
		}
		g.NextWeek();
		Assert.True(g.Shows("\"Battle\"") && g.Shows($"An attack from\\n{city}\\nhas reached\\nthe monster nest!"));
		Assert.Null(Marker(g));
		g.Tap("To Battle", 150);
		Assert.True(g.Shows("Next turn") && g.Shows("world unit Swordsman hp 6 player") && g.Shows("enemy at"));
		Assert.Equal(0, g.Quit());
	}

	[Fact]
	public void AfterTheBattleTheOrderIsGoneAndTheWeeksGoOn()
	{
		using var first = GameProcess.NewGame(true);
		first.NextWeek();
		int weeks = OrderAgainstNest(first);
		for (int i = 0; i < weeks; i++) first.NextWeek();
		// Left at the battle prompt and continued: the prompt is back and the week goes on as in one sitting.
		Assert.Equal(0, first.Quit());
		using var g = GameProcess.Continue(first.DataPath);
		g.Tap("To Battle", 150);
		FightToTheEnd(g);
		Assert.True(g.Shows("\"Next Week\""));
		Assert.Null(Marker(g));
		g.Do("pause");
		Assert.Equal("", GameProcess.ReadSave(g.DataPath)["attacks"]);
		// The army spawned in week 3 took its first step in the battle's week: it has left its nest.
		string[] army = GameProcess.ReadSave(g.DataPath)["Armies"].Split('|');
		Assert.NotEqual(army[3], army[1]);
		Assert.Equal(0, g.Quit());
	}

	[Fact]
	public void ACancelledOrderNeverReachesItsTarget()
	{
		using var g = GameProcess.NewGame(true);
		int weeks = OrderAgainstNest(g);
		g.Tap("Cancel attack");
		Assert.True(g.Shows($"Launch Attack\\n(arrives in {weeks} wks)"));
		Assert.Null(Marker(g));
		for (int i = 0; i < weeks; i++) g.NextWeek();
		Assert.False(g.Shows("To Battle"));
		g.Do("pause");
		Assert.Equal("", GameProcess.ReadSave(g.DataPath)["attacks"]);
		Assert.Equal(0, g.Quit());
	}

	[Fact]
	public void WithoutUnitsAnOrderIsCancelledAndNoNewOneCanBeGiven()
	{
		using var g = GameProcess.NewGame(true);
		string city = CityName(g);
		int weeks = OrderAgainstNest(g);
		DisbandAll(g);
		Assert.True(g.Shows("\"0/6\""));
		for (int i = 0; i < weeks; i++) g.NextWeek();
		Assert.True(g.Shows("Attack cancelled") && g.Shows($"The attack from\\n{city}\\nhas been cancelled due\\nto a lack of units."));
		g.Tap("\"Ok\"", 30);
		var nest = SeenNest(g);
		g.Do($"tap {nest.x - 30} {nest.y - 30}", "frames 10");
		Assert.Contains(g.Screen, l => l.Contains("Cannot attack\\n(no army)\" disabled"));
		g.Tap("Cannot attack");
		Assert.Null(Marker(g));
		Assert.Equal(0, g.Quit());
	}

	[Fact]
	public void ASpawnedArmyMarchesOnTheCityUnseenUntilExploredLandAndAttacksIt()
	{
		using var g = GameProcess.NewGame(true);
		string city = CityName(g);
		var seenWeeks = new List<string>();
		int last = int.MaxValue, week = 1;
		while (!g.Shows("To Battle")) {
			Assert.True(++week < 14, "no attack from an army");
			g.NextWeek();
			// The army comes from the east, past a portrait screen's edge: while the city is centred, the map is scrolled.
			if (g.At("world city").x > 250 && !g.Shows("To Battle"))
				g.Do("drag 500 640 370 640", "frames 30");
			var armies = Armies(g);
			if (week < 3) continue;
			var (cx, cy) = g.At("world city");
			var army = armies.OrderBy(a => Distance(a, cx, cy)).First();
			int d = Distance(army, cx, cy);
			Assert.True(last == int.MaxValue || d <= last && d >= last - 1, $"week {week}: {d} tiles after {last}");
			last = d;
			Assert.True(g.Tiles()[(army.x, army.y)].Contains("unexplored") == army.hidden, $"week {week}: seen off explored land");
			if (!army.hidden && d > 0 && !g.Shows("To Battle")) {
				g.Do($"tap {army.x - 30} {army.y - 30}", "frames 10");
				seenWeeks.Add(Regex.Match(string.Join("\n", g.Screen), @"arrives in (\d+ \w+)\)").Groups[1].Value);
			}
		}
		Assert.Equal(0, last);
		Assert.Contains("3 wks", seenWeeks);
		Assert.Equal(new[] { "2 wks", "1 week" }, seenWeeks.TakeLast(2));
		Assert.True(g.Shows($"An attack from\\nthe monster army\\nhas reached\\n{city}!"));
		g.Do("pause");
		Assert.Equal(new[] { "1", "0", "0", "0" }, GameProcess.ReadSave(g.DataPath)["attacks"].Split('=').Where((f, i) => i % 2 == 0 || i == 5));
		string[] marching = Marching(g.DataPath);
		Assert.NotEmpty(marching);
		// Left at the prompt and continued: after the battle the other armies stand where they stood, their week's step walked once.
		Assert.Equal(0, g.Quit());
		using var next = GameProcess.Continue(g.DataPath);
		next.Tap("To Battle", 150);
		Assert.True(next.Shows("Next turn") && next.Shows("world unit Swordsman hp 6 player"));
		// The defence lost, its city falls with the game, and the week still goes on behind the defeat window.
		FightToTheEnd(next);
		Assert.True(next.Shows("\"Next Week\"") || next.Shows("\"Defeat\""));
		next.Do("pause");
		Assert.Equal(marching, Marching(next.DataPath));
		Assert.Equal(0, next.Quit());
	}

	[Fact]
	public void ALostCityTakesItsOrdersWithIt()
	{
		using var g = GameProcess.NewGame(true);
		string city = CityName(g);
		for (int week = 1; week < 7; week++) g.NextWeek();
		Assert.Equal(3, OrderAgainstNest(g));
		DisbandAll(g);
		for (int i = 0; i < 4 && !g.Shows("City lost"); i++) g.NextWeek();
		Assert.True(g.Shows($"{city}\\nwas destroyed by a monster\\nnest and your army was defeated!"));
		g.Do("pause");
		Assert.Equal("", GameProcess.ReadSave(g.DataPath)["attacks"]);
		Assert.Equal(0, g.Quit());
	}

	// ---- helpers ----

	// Plays the battle to its end, the player's units always resting, and closes the windows until the map or the defeat window is up.
	static void FightToTheEnd(GameProcess g)
	{
		for (int i = 0; i < 60 && !g.Shows("End Battle") && !g.Shows("Choose spoils"); i++)
			if (g.Shows("Next turn")) g.Tap("ArmyPanelBtn3.png", 30); else g.Do("frames 30");
		g.Tap(g.Shows("End Battle") ? "End Battle" : "Choose spoils", 150);
		for (int i = 0; i < 4 && !g.Shows("\"Next Week\"") && !g.Shows("\"Defeat\""); i++)
			g.Tap(g.Shows("Select card") ? "Select card" : "\"Ok\"", 90);
	}

	// The saved armies that have not reached their target: each one's tile and target.
	static string[] Marching(string dataPath)
	{
		return GameProcess.ReadSave(dataPath)["Armies"].Split('+').Select(a => a.Split('|')).Where(a => a[1] != a[2]).Select(a => a[1] + a[2]).ToArray();
	}

	// Selects the nest on explored land and launches the attack; returns the weeks it said it takes.
	static int OrderAgainstNest(GameProcess g)
	{
		var nest = SeenNest(g);
		g.Do($"tap {nest.x - 30} {nest.y - 30}", "frames 10");
		int weeks = int.Parse(Regex.Match(string.Join("\n", g.Screen), @"Launch Attack\\n\(arrives in (\d+) w").Groups[1].Value);
		g.Tap("Launch Attack");
		return weeks;
	}

	static void DisbandAll(GameProcess g)
	{
		g.Tap("ArmyBtn.png");
		while (g.Shows("War.png")) {
			g.Tap("War.png", 5);
			g.Tap("Disband", 5);
			g.Tap("\"Ok\"", 15);
		}
	}

	// The weeks shown on the attack marker, or null when none is shown.
	static string Marker(GameProcess g)
	{
		string frame = g.Screen.FirstOrDefault(l => l.Contains("AttackIndicator.png"));
		if (frame == null) return null;
		var f = GameProcess.Box(frame);
		string label = g.Screen.FirstOrDefault(l => l.StartsWith("text") && GameProcess.Inside(f, GameProcess.Box(l).x + GameProcess.Box(l).w / 2, GameProcess.Box(l).y + GameProcess.Box(l).h / 2));
		return Regex.Match(label, "text \"(.*)\"").Groups[1].Value;
	}

	static (int x, int y) SeenNest(GameProcess g)
	{
		return World(g, "nest").Select(p => (p.x, p.y)).First(p => !g.Tiles()[(p.x, p.y)].Contains("unexplored"));
	}

	static List<(int x, int y, bool hidden)> Armies(GameProcess g) { return World(g, "army"); }

	static List<(int x, int y, bool hidden)> World(GameProcess g, string what)
	{
		return g.Screen.Select(l => Regex.Match(l, "^world " + what + @"( hidden)? at \((-?\d+),(-?\d+)\)")).Where(m => m.Success)
			.Select(m => (int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), m.Groups[1].Success)).ToList();
	}

	static int Distance((int x, int y, bool hidden) a, int x, int y) { return Math.Max(Math.Abs(a.x - x), Math.Abs(a.y - y)) / 100; }

	static string CityName(GameProcess g)
	{
		return g.Screen.Select(l => Regex.Match(l, @"^world city (.*) at \(")).First(m => m.Success).Groups[1].Value;
	}
}
