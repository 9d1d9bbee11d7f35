// Combat through the start: an attack reaching its battle, the cards and their prompts, turns, panels, the end; then
// the rules they rest on. Most battles are saved by hand into a started game and resumed with Continue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class CombatTests
{
	[Fact]
	public void AnAttackReachesItsBattleAndATowerBesideTheNestShootsFirst()
	{
		// The attack's fourth '='-separated field holds the nest as "x,y", and the saved tiles
		// form one '|' list indexed x * 35 + y; a nest at 4,7, for example, is tile 147.
		using var g = Continue(s => {
			string[] nest = s["attacks"].Split('=')[3].Split(','), tiles = s["Tiles"].Split('|');
			int at = int.Parse(nest[0]) * 35 + int.Parse(nest[1]);
			// The eight offsets are the neighbours at ±1 in y, ±35 in x and the four diagonals
			// (±34, ±36); the first neighbour whose saved string is at least 10 characters long
			// gets the tower.
			int k = new[] { -36, -35, -34, -1, 1, 34, 35, 36 }.Select(d => at + d).First(i => tiles[i].Length >= 10);
			tiles[k] = tiles[k][0] + "004" + tiles[k].Substring(4);  // a finished tower
			s["Tiles"] = string.Join("|", tiles);
		});
		// Up to eight weeks are played, taking the "Material influx" choice whenever it comes up,
		// until the battle prompt appears.
		for (int week = 0; week < 8 && !g.Shows("To Battle"); week++)
			g.Tap(g.Shows("Material influx") ? "Material influx" : "Next Week", 150);
		g.Tap("To Battle", 20);
		// EnemyHP sums every enemy hit point on screen, so the drop of 2 after 60 frames is the
		// tower's shot, taken before the player acts.
		int enemyHP = EnemyHP(g);
		g.Do("frames 60");
		Assert.Equal(enemyHP - 2, EnemyHP(g));
		// The Hud order is command, redraws, deck, discard, player base and enemy base.
		Assert.Equal("1/2 0/2 15 0 8 11", Hud(g));
		Assert.Equal(4, g.Screen.Count(l => l.StartsWith("card ")));
		Assert.Equal(2, g.Screen.Count(l => l.Contains("unit Swordsman hp 6 player")));
		g.Tap("ZoomBtn.png", 60);  // zoomed out: the narrow screen shows the bases too
		Assert.True(All(g, "base player", "base enemy", "Next turn", "ZoomBtn.png") && g.Screen.Count(l => l.Contains("tile battlefield")) > 99);
	}

	[Fact]
	public void ACardIsEnlargedThenPlayedRedrawnOrPutBack()
	{
		// Units are "type hp x y"; here the hand holds four cards, there is 1 command, and the
		// deck holds eight Strife cards.
		using var g = Battle("Swordsman 6 1 4, Monster_Swordsman 3 8 4", "Strife All_Retreat Savage_Blows Zap", 1);
		g.Tap("card Strife");
		Assert.True(g.Shows("Strife card - cannot be played") && !g.Shows("\"Play\"") && !g.Shows("\"Redraw\""));
		g.Tap("\"Back\"");
		Assert.False(g.Shows("\"Back\""));
		g.Tap("card All_Retreat");
		Assert.True(All(g, "Card_Redraw_G.png", "\"+2\""));
		g.Tap("\"Play\"");
		// All_Retreat adds the two redraws it showed as +2 and goes to the discard pile, while
		// command stays at 1.
		Assert.Equal("1/2 2/2 8 1 8 11", Hud(g));
		Play(g, "Savage_Blows");
		Assert.Equal("0/2 2/2 8 2 8 11", Hud(g));
		g.Tap("card Zap");
		// With command now 0, Zap is offered only for redrawing.
		Assert.True(g.Shows("\"Redraw\"") && !g.Shows("\"Play\""));
		// A redraw spends one of the two redraws, takes a Strife from the deck (8 to 7) and puts
		// Zap on the discard pile (2 to 3).
		g.Tap("\"Redraw\"", 60);
		Assert.Equal("0/2 1/2 7 3 8 11", Hud(g));
		Assert.True(g.Shows("card Strife") && !g.Shows("card Zap"));
	}

	[Fact]
	public void UnitAndTilePromptsMoveBlastAndBless()
	{
		// extraCommand 2 raises the command maximum from 2 to 4, as the "4/4" below shows.
		using var g = Battle("Cavalry 6 2 2, Archer 3 2 4, Monster_Swordsman 3 6 4, Monster_SuperSwordsman 6 6 5", "Mounted_move Meteor Inspire", 4, extraCommand: 2);
		var tile = Grid(g, "Cavalry", 2, 2, "Monster_Swordsman", 6, 4);
		Play(g, "Mounted_move");
		Assert.True(g.Shows("Select a cavalry unit"));
		g.Tap("\"Cancel\"");
		// Cancelling the prompt returns the card to the hand, and no command is spent.
		Assert.True(g.Shows("card Mounted_move") && Hud(g) == "4/4 0/2 8 0 8 11");
		Play(g, "Mounted_move");
		g.Do("tap " + tile(6, 5), "frames 30");  // no cavalry there
		Assert.True(g.Shows("Select a cavalry unit"));
		g.Do("tap " + tile(2, 2), "frames 30");
		Assert.True(g.Shows("tile to move to"));
		g.Do("tap " + tile(4, 2), "frames 60");
		At(g, "Cavalry", tile(4, 2));
		Play(g, "Meteor");
		g.Do("tap " + tile(6, 4), "frames 90");
		// The blasted tile and the one below it both lose 2: the swordsman goes from 3 to 1 and
		// the super swordsman at (6,5) from 6 to 4.
		Assert.True(All(g, "Monster_Swordsman hp 1", "Monster_SuperSwordsman hp 4"));
		Play(g, "Inspire");
		Assert.True(g.Shows("Select a unit to bless"));
		g.Do("tap " + tile(2, 4), "frames 90");
		// The archer blessed at (2,4) goes from 3 to 5; the three cards played cost one command
		// each, leaving 1 of 4.
		Assert.True(g.Shows("unit Archer hp 5 player") && Hud(g) == "1/4 0/2 8 3 8 11");
	}

	[Fact]
	public void UnitTypeAndHandPromptsShiftResurrectAndPurge()
	{
		// The casualty "000202" is one unit, coded as type 00 at tile 02,02; Resurrect brings it
		// back there below.
		using var g = Battle("Archer 3 2 4, Archer 3 3 6, Monster_Swordsman 3 8 1", "Shift Resurrect Trash Strife", 3,
			extraCommand: 1, casualties: "000202");
		var tile = Grid(g, "Archer", 2, 4, "Monster_Swordsman", 8, 1);
		Play(g, "Shift");
		g.Tap("Arc.png");
		Assert.True(All(g, "move your archers", "\"Up\"", "\"Down\""));
		// "Up" moves each archer one tile up, to a higher y: the one at (2,4) ends on (2,5).
		g.Tap("\"Up\"", 60);
		At(g, "Archer", tile(2, 5));
		Play(g, "Resurrect");
		g.Tap("War.png");
		Assert.True(g.Shows("Resurrect at"));
		g.Do("tap " + tile(2, 2), "frames 60");
		At(g, "Swordsman hp 2 player", tile(2, 2));
		Play(g, "Trash");
		Assert.True(All(g, "Select a card to purge", "Purge no cards"));
		g.Tap("card Strife");
		g.Tap("\"Purge\"");
		g.Tap("Purge only 1 card", 60);
		Assert.True(!g.Shows("card ") && Hud(g) == "0/3 2/2 8 2 8 11");  // Shift gave a redraw per archer
		g.Quit();
		// Ten of the twelve cards set up (four in the hand, eight in the deck) are left in the
		// saved deck once Trash has purged.
		Assert.Equal(10, GameProcess.ReadSave(g.DataPath)["Cards"].Split('|').Length);
	}

	[Fact]
	public void NextTurnTheArcherAndCavalryStrikeTheEnemyAnswersAndTheBasesAreHit()
	{
		using var g = Battle("Archer 3 3 4, Cavalry 6 3 2, Swordsman 6 9 6, Monster_Swordsman 3 5 6, Monster_Swordsman 3 4 4, Monster_SuperSwordsman 6 4 1, " +
			"Monster_Swordsman 3 1 8", "Tactics Valor Grit", 0);
		Assert.True(All(g, "unit Archer hp 3 player", "unit Cavalry hp 6 player"));
		g.Tap("card Tactics");
		Assert.True(All(g, "Card_Action_G.png", "\"+2\""));
		g.Tap("\"Play\"");
		g.Tap("Next turn", 10);
		Assert.False(g.Shows("Next turn"));
		g.Do("frames 400");
		// Valor: the archer's corner 3+1 kills, its side 1+1 wounds, the cavalry's corner 2+1; Grit: the answers are 2-1, 3-1
		Assert.Equal(3, g.Screen.Count(l => l.Contains("unit Monster_")));
		Assert.True(All(g, "unit Monster_Swordsman hp 1", "unit Monster_SuperSwordsman hp 3", "unit Archer hp 2", "unit Cavalry hp 4", "card Valor", "Next turn"));
		Assert.Equal("2/2 0/2 6 1 6 9", Hud(g));  // Tactics keeps the hand; each base lost 2
		g.Quit();
		Assert.Equal("1", GameProcess.ReadSave(g.DataPath)["combat"].Split('+')[6]);  // a strife card for the first hit on the city
	}

	[Fact]
	public void ImprovisationPlaysAFreeCardCopyCopiesAllHaltHoldsAndSavageBlowsHitsHarder()
	{
		using var g = Battle("Swordsman 6 3 4, Swordsman 6 2 7, Monster_SuperSwordsman 6 4 4, Monster_Swordsman 3 8 1", "Improvisation Copy All_Retreat Strife", 1,
			deck: "Savage_Blows");
		var tile = Grid(g, "Swordsman", 3, 4, "Monster_Swordsman", 8, 1);
		Play(g, "Improvisation");
		Assert.True(All(g, "card Savage_Blows", "\"Play\"", "\"Discard\""));
		g.Tap("\"Play\"", 60);
		// Command is still 1 after Improvisation and the Savage_Blows it played for free.
		Assert.Equal("1/2 2/2 1 1 8 11", Hud(g));
		Play(g, "Copy");
		Assert.True(g.Shows("Select a card to copy"));
		g.Tap("card All_Retreat");
		g.Tap("\"Copy\"", 60);
		// Copy leaves a second All_Retreat in the hand beside the original.
		Assert.Equal(2, g.Screen.Count(l => l.StartsWith("card All_Retreat")));
		Play(g, "All_Retreat");
		g.Tap("Next turn", 400);
		Assert.True(All(g, "unit Monster_SuperSwordsman hp 3", "unit Swordsman hp 3 player"));  // 2+1, and 3 back
		// The swordsman at (2,7) keeps its tile and all 6 hit points.
		At(g, "Swordsman hp 6", tile(2, 7));
	}

	[Fact]
	public void UnitPanelZoomAndPauseWindow()
	{
		using var g = Battle("Archer 3 1 7, Monster_Swordsman 3 9 0", "Strife", 1);
		string archer = Pos(g, "Archer");
		g.Do("tap " + archer, "frames 20");
		// A tap on a unit opens its panel, and a second tap on it closes the panel again.
		Assert.True(All(g, "CombatPanel.png", "\"Archer\"", "\"3(1)\"", "Diagram_Arc.png"));
		g.Do("tap " + archer, "frames 20");
		Assert.False(g.Shows("CombatPanel.png"));
		g.Do("tap " + Pos(g, "Monster_Swordsman"), "frames 20");
		Assert.True(All(g, "\"Monster Warrior\"", "\"2\"", "Diagram_War.png"));
		// A tap at the top of the screen, away from the panel, closes it.
		g.Do("tap 640 40", "frames 20");
		Assert.False(g.Shows("CombatPanel.png"));
		g.Tap("ZoomBtn.png", 60);
		// Zooming moves the archer's screen point, so points taken before a zoom no longer match.
		Assert.NotEqual(archer, Pos(g, "Archer"));
		// Options, Help and Resume each come after a tap on panelBG.png, while Back and Close are
		// tapped straight after the window they close; after every button the "Paused" window must
		// be gone.
		foreach (var (button, shows) in new[] { ("\"Options\"", "\"Sound ON\""), ("\"Back\"", ""), ("\"Help\"", "\"Game help\""), ("\"Close\"", ""), ("\"Resume\"", "Next turn") }) {
			if (shows != "") g.Tap("panelBG.png");
			g.Tap(button);
			Assert.True(g.Shows(shows) && !g.Shows("\"Paused\""), button);
		}
	}

	[Fact]
	public void VictoryPaysPointsAndTheBountyThenTheSpoilsAndTheNestFalls()
	{
		using var g = Battle("Archer 3 3 4, Monster_Archer 1 5 6", "Bounty", 1, casualties: "000202");
		Play(g, "Bounty");
		g.Tap("Next turn", 150);
		Assert.True(All(g, "\"Victory!\"", "Casualties:", "War.png", "Victory Points: 10", "Card bonus: 1", "MediumGemIcon.png"));
		g.Tap("Choose spoils");
		var offered = Cards(g);
		g.Do("drag 600 600 240 600", "frames 60");
		// The drag scrolls the spoils row, and together the two views show all four SpoilsCards
		// that Battle saves.
		Assert.True(g.Shows("Choose one card") && offered.Union(Cards(g)).Count() == 4);
		g.Tap("Select card", 150);
		Assert.True(All(g, "Enemy destroyed", "\"1/6\""));
		g.Tap("\"Ok\"");
		g.Quit();
		var save = GameProcess.ReadSave(g.DataPath);
		// The joined string is 10 victory points, 1 gem and an empty combat field, since the
		// finished battle no longer has a saved combat.
		Assert.Equal("10 1 ", save["victoryPoints"] + " " + save["gems"] + " " + save["combat"]);
	}

	[Fact]
	public void DefeatGivesAStrifeCardAndEndsTheBattle()
	{
		// A player base of 2 is low enough for the monster's attack to end the battle in one turn.
		using var g = Battle("Swordsman 6 5 8, Monster_Swordsman 3 1 4", "", 1, playerBase: 2);
		g.Tap("Next turn", 300);
		Assert.True(All(g, "\"Defeat!\"", "Strife cards gained: 1", "No Victory Points.", "StrifeIcon.png"));
		g.Tap("End Battle", 150);
		Assert.True(All(g, "Next Week", "\"1/6\""));
		g.Quit();
		// Characters 2 and 3 of each saved card are its type number, as Battle writes them; nine
		// cards carry the same type number as the deck's eight Strife cards.
		Assert.Equal(9, GameProcess.ReadSave(g.DataPath)["Cards"].Split('|').Count(c => c.Substring(2, 2) == "18"));
	}

	[Fact]
	public void ZapAndCavalryMovePushTheUnitsInTheirWay()
	{
		using var g = Battle("Cavalry 6 2 2, Monster_SuperSwordsman 6 6 4, Monster_Swordsman 3 7 4, Monster_Archer 1 3 2", "Zap Mounted_move", 2);
		var tile = Grid(g, "Cavalry", 2, 2, "Monster_SuperSwordsman", 6, 4);
		Play(g, "Zap");
		g.Do("tap " + tile(6, 4), "frames 60");
		// Zap pushes the super swordsman from (6,4) to (7,4), and it in turn pushes the swordsman
		// from (7,4) to (8,4).
		At(g, "Monster_SuperSwordsman hp 3", tile(7, 4));
		At(g, "Monster_Swordsman", tile(8, 4));
		Play(g, "Mounted_move");
		g.Do("tap " + tile(2, 2), "frames 30", "tap " + tile(4, 2), "frames 90");
		At(g, "Cavalry", tile(4, 2));
		// The cavalry's move to (4,2) pushes the archer from (3,2) on to (5,2).
		At(g, "Monster_Archer", tile(5, 2));
	}

	[Fact]
	public void ParalysisStopsAnAttackAndProtectionTheDamageForOneTurn()
	{
		using var g = Battle("Swordsman 6 3 2, Swordsman 6 3 6, Monster_SuperSwordsman 6 4 2, Monster_Archer 1 8 8, Monster_SuperSwordsman 6 4 6", "Protection Paralyze", 2);
		var tile = Grid(g, "Swordsman", 3, 2, "Monster_Archer", 8, 8);
		Play(g, "Protection");
		g.Do("tap " + tile(3, 2), "frames 40");
		Play(g, "Paralyze");
		g.Do("tap " + tile(4, 6), "frames 40");
		g.Tap("Next turn", 400);
		// For one turn the protected swordsman takes no damage and the paralysed super swordsman
		// deals none, so both swordsmen keep 6 hit points.
		Assert.Equal(2, g.Screen.Count(l => l.Contains("unit Swordsman hp 6 player")));
		Assert.Equal(2, g.Screen.Count(l => l.Contains("unit Monster_SuperSwordsman hp 4")));
		Assert.Equal("1/2 0/2 4 2 8 11", Hud(g));  // four new cards
		g.Tap("Next turn", 400);
		// One turn later the protection has ended, and the swordsman at (3,2) is down to 3.
		Assert.True(All(g, "unit Swordsman hp 3 player", "unit Swordsman hp 6 player"));
	}

	[Fact]
	public void TheBattleIsWonAtTheEnemyBaseAndLostWithTheLastUnit()
	{
		// The swordsman at (9,4) reaches an enemy base of 2 and wins in one turn.
		using (var g = Battle("Swordsman 6 9 4, Monster_Swordsman 3 5 8", "", 0, enemyBase: 2)) {
			g.Tap("Next turn", 150);
			Assert.True(All(g, "\"Victory!\"", "All your units survived!"));
		}
		// The archer with 1 hit point is the player's only unit, and losing it ends the battle in
		// defeat.
		using var h = Battle("Archer 1 3 4, Monster_SuperSwordsman 6 4 4", "", 0);
		h.Tap("Next turn", 300);
		Assert.True(All(h, "\"Defeat!\"", "Arc.png", "End Battle"));
	}

	// A game started as a player starts it (War Chief, first city, the nest bar's nest attacked), saved on quitting.
	static readonly Lazy<string> Launched = new Lazy<string>(() => {
		// Lazy runs this once, on the first read of Launched.Value, and every later test starts
		// from the same data path.
		using var g = new GameProcess();
		g.Do("frames 90");
		foreach (string button in new[] { "NewGameBtn.png", "\"Yes\"", "Choose Emperor", "\"Start\"", "CityBtn2.png", "Launch Attack" })
			g.Tap(button, 60);
		Assert.Equal(0, g.Quit());
		return g.DataPath;
	});

	// That game with its save changed, continued.
	static GameProcess Continue(Action<Dictionary<string, string>> change)
	{
		// CopyData gets the change to apply to the save's fields, and the copied game is then
		// resumed through the Continue button.
		var g = new GameProcess(GameProcess.CopyData(Launched.Value, change));
		g.Do("frames 90");
		g.Tap("ContinueBtn.png", 90);
		return g;
	}

	// A battle with the attacked nest as the game saves it: units ("type hp x y", monsters the enemy's), the hand, command,
	// casualties (type, x, y: two digits each), the bases' hit points, the deck; the camera zoomed out.
	static GameProcess Battle(string units, string hand, int command, int extraCommand = 0, string casualties = "", int playerBase = 8, int enemyBase = 11,
		string deck = "Strife Strife Strife Strife Strife Strife Strife Strife")
	{
		// Each unit becomes the number of its Unit.Type, then 1 for a player unit or 0 for a
		// monster, then hp, x and y as two digits and "00". With n as the type number, "Swordsman
		// 6 1 4" gives n followed by "16010400".
		string Side(bool player) => string.Concat(units.Split(", ").Select(u => u.Split(' ')).Where(u => u[0].StartsWith("Monster") != player)
			.Select(u => $"{(int)Enum.Parse<Unit.Type>(u[0])}{(player ? 1 : 0)}{u[1]}{int.Parse(u[2]):00}{int.Parse(u[3]):00}00"));
		return Continue(s => {
			// The fields are split by '+'; index 6, after the two base values, is the field that
			// the strife test later expects as "1".
			s["combat"] = $"{Side(true)}+{Side(false)}+{casualties}++{playerBase}+{enemyBase}+0+False+False+False+0+0";
			// Command is the seventh field and extraCommand the seventeenth, and the Hud shows
			// command over 2 plus extraCommand, for example "0/3" with extraCommand 1.
			s["combatBasics"] = $"1+3+0+1+0+0+{command}+0+0+0+0+0+0+0+0+0+{extraCommand}+0";
			string Cards(string names, bool inHand) => string.Concat(names.Split(' ', StringSplitOptions.RemoveEmptyEntries)
				.Select((c, i) => $"|{(inHand ? "04" : "01")}{(int)Enum.Parse<Card.Type>(c):00}{(inHand ? "0" + i : "-1")}0"));
			s["Cards"] = (Cards(hand, true) + Cards(deck, false)).Substring(1);
			// These four spoils are the ones the victory test scrolls through.
			s["SpoilsCards"] = "0019-10|0008-10|0007-10|0005-10";
			s["battleZoom"] = "False";
			// Only an attacks value ending in "=number=0" is changed, and its last two fields
			// become 0 and 1; any other value stays as it is.
			s["attacks"] = Regex.Replace(s["attacks"], @"=\d+=0$", "=0=1");
		});
	}

	static void Play(GameProcess g, string card)
	{
		g.Tap("card " + card);
		g.Tap("\"Play\"");
	}

	static string[] Cards(GameProcess g) => g.Screen.Where(l => l.StartsWith("card ")).Select(l => l.Split(' ')[1]).ToArray();

	static bool All(GameProcess g, params string[] texts) => texts.All(g.Shows);

	/// <summary>
	/// The point is returned as "x y" so that it can be tapped or passed to Points.
	/// </summary>
	static string Pos(GameProcess g, string unit) { var p = g.At("world unit " + unit); return p.x + " " + p.y; }

	/// <summary>
	/// Points("10 20", "30 40"), for example, gives 10, 20, 30, 40.
	/// </summary>
	static float[] Points(params string[] points) => string.Join(" ", points).Split(' ').Select(float.Parse).ToArray();

	static void At(GameProcess g, string unit, string point)
	{
		float[] p = Points(Pos(g, unit), point);
		// The unit must be within 3 pixels of the point, counting the x and y differences
		// together.
		Assert.True(Math.Abs(p[0] - p[2]) + Math.Abs(p[1] - p[3]) < 3, unit + " at " + Pos(g, unit) + ", not " + point);
	}

	// The screen point of a tile, from two units on known tiles in different rows and columns.
	static Func<int, int, string> Grid(GameProcess g, string a, int ax, int ay, string b, int bx, int by)
	{
		float[] p = Points(Pos(g, a), Pos(g, b));
		// Each axis is interpolated linearly between the two units. With one unit on tile (2,2) at
		// (100,500) and the other on (6,4) at (500,300), tile(4,2) gives "300 500".
		return (x, y) => $"{p[0] + (x - ax) * (p[2] - p[0]) / (bx - ax):0} {p[1] + (y - ay) * (p[3] - p[1]) / (by - ay):0}";
	}

	// Command, redraws, deck and discard (the numbers at the bottom), the bases' hit points (the left bar, the player's, first).
	static string Hud(GameProcess g)
	{
		// Matches are sorted by their first group, the x position, read as a number, and their
		// second group is returned, so the results run from left to right.
		string[] Find(string pattern) => g.Screen.Select(l => Regex.Match(l, pattern)).Where(m => m.Success)
			.OrderBy(m => int.Parse(m.Groups[1].Value)).Select(m => m.Groups[2].Value).ToArray();
		// The piles are number texts with a y from 1100 to 1299; the leftmost is the deck and the
		// rightmost the discard pile.
		string[] piles = Find("^text \\((\\d+),1[12]\\d\\d .* text \"(\\d+)\"$");
		// The lookahead reads the x of each base bar into group 1 and its hp into group 2, so
		// sorting by x puts the player's base first.
		return string.Join(" ", Find("^text \\((\\d+).* text \"(\\d/\\d)\"$").Concat(new[] { piles[0], piles[^1] }).Concat(Find(@"end zone hp (?=\d+ at \((\d+))(\d+)")));
	}
	static int EnemyHP(GameProcess g) => g.Screen.Select(l => Regex.Match(l, @"hp (\d+) enemy")).Where(m => m.Success).Sum(m => int.Parse(m.Groups[1].Value));
}
