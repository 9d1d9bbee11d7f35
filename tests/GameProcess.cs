// Runs the start (the example program) as the player would: its own process, commands on standard input, the screen read back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public sealed class GameProcess : IDisposable
{
	readonly Process process;
	readonly StringBuilder log = new StringBuilder();
	public readonly string DataPath;
	public List<string> Screen = new List<string>();

	public GameProcess(string dataPath = null)
	{
		DataPath = dataPath ?? NewDataPath();
		var info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(DataPath);
		process = Process.Start(info);
		process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		process.BeginErrorReadLine();
	}

	public static string NewDataPath()
	{
		string path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	public string Log { get { lock (log) return log.ToString(); } }

	// Whether the log holds the text, waiting up to five seconds for it: the log is read on its own thread, so a line
	// written before the screen can come in after it.
	public bool Logged(string text)
	{
		for (int i = 0; i < 50 && !Log.Contains(text); i++) System.Threading.Thread.Sleep(100);
		return Log.Contains(text);
	}

	// Sends the commands, then reads the screen back.
	public List<string> Do(params string[] commands)
	{
		foreach (string command in commands) process.StandardInput.WriteLine(command);
		process.StandardInput.WriteLine("screen");
		process.StandardInput.Flush();
		Screen = new List<string>();
		string line;
		while ((line = process.StandardOutput.ReadLine()) != "end of screen") {
			Assert.True(line != null, "the game stopped:\n" + Log);
			Screen.Add(line);
		}
		Assert.DoesNotContain("Exception:", Log);
		return Screen;
	}

	public bool Shows(string text) { return Screen.Any(l => l.Contains(text)); }

	// The centre of the first visible line that holds the text, e.g. a button's label or image.
	public string Centre(string text)
	{
		string line = Screen.FirstOrDefault(l => l.Contains(text) && !l.StartsWith("world"));
		Assert.True(line != null, "not on screen: " + text + "\n" + string.Join("\n", Screen));
		var b = Box(line);
		return (b.x + b.w / 2) + " " + (b.y + b.h / 2);
	}

	public List<string> Tap(string text, int frames = 30) { return Do("tap " + Centre(text), "frames " + frames); }

	// Taps the button whose line holds the text (or that lies under such a text's start), at a point of it that no other
	// enabled button at its depth or nearer covers.
	public List<string> Press(string text, int frames = 30)
	{
		var buttons = Screen.Where(l => l.StartsWith("button")).ToList();
		var t = Box(Screen.FirstOrDefault(l => l.StartsWith("text") && l.Contains(text)) ?? "(0,0 0x0)");
		string line = buttons.FirstOrDefault(l => l.Contains(text)) ?? buttons.Where(l => Inside(Box(l), t.x + Math.Min(t.w / 2, 20), t.y + t.h / 2)).OrderBy(Depth).FirstOrDefault();
		Assert.True(line != null, "no button " + text + "\n" + Shown());
		var r = Box(line);
		var above = buttons.Where(l => l != line && !l.EndsWith("disabled") && Depth(l) <= Depth(line)).Select(Box).ToList();
		var points = Enumerable.Range(0, r.h / 6).SelectMany(j => Enumerable.Range(0, r.w / 6).Select(i => (x: Math.Max(r.x, 0) + 3 + 6 * i, y: Math.Max(r.y, 0) + 3 + 6 * j)));
		var p = points.Where(q => !above.Any(o => Inside(o, q.x, q.y))).DefaultIfEmpty((x: r.x + r.w / 2, y: r.y + r.h / 2)).First();
		return Do($"tap {p.x} {p.y}", "frames " + frames);
	}

	// A new game as the player starts it: New game, Yes where it asks about the tutorial, Choose Emperor; the starting city
	// window is up, or with start its Start is pressed and the map is up.
	public static GameProcess NewGame(bool start = false)
	{
		var g = new GameProcess();
		g.Do("frames 30");
		g.Press("NewGameBtn.png");
		if (g.Shows("Are you sure"))
			g.Press("\"Yes\"", 60);
		g.Press("Choose Emperor", 90);
		if (start)
			g.Press("\"Start\"", 90);
		return g;
	}

	// A game in the data folder as the player goes back to it: Continue on the main menu.
	public static GameProcess Continue(string dir, int frames = 150)
	{
		var g = new GameProcess(dir);
		g.Do("frames 90");
		g.Press("ContinueBtn.png", frames);
		return g;
	}

	// Next Week; a city upgrade window that opens is answered with material, or a settler at the cap.
	public void NextWeek()
	{
		Press("Next Week", 150);
		if (Shows("Material influx"))
			Press("Material influx", 90);
		else if (Shows("At maximum"))
			Tap("\"Settler\"", 90);
	}

	public void See(params string[] texts)
	{
		foreach (string text in texts)
			Assert.True(Shows(text), "not on screen: " + text + "\n" + Shown());
	}

	// The screen without the world's tiles, for messages.
	string Shown() { return string.Join("\n", Screen.Where(l => !l.StartsWith("world tile"))); }

	// The screen positions of the world objects whose line starts with the text, e.g. "world city" or "world unit Archer".
	public List<(int x, int y)> Positions(string start)
	{
		return Screen.Where(l => l.StartsWith(start)).Select(l => Regex.Match(l, @"at \((-?\d+),(-?\d+)\)$"))
			.Select(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))).ToList();
	}

	public (int x, int y) At(string start) { return Positions(start).First(); }

	// Screen position → terrain ("Plains", "Forest unexplored", ...) of the world tiles on screen.
	public Dictionary<(int x, int y), string> Tiles()
	{
		return Screen.Select(l => Regex.Match(l, @"^world tile (.+) at \((-?\d+),(-?\d+)\)")).Where(m => m.Success)
			.ToDictionary(m => (int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)), m => m.Groups[1].Value);
	}

	// An item's rectangle on screen, from its line: "(x,y wxh)".
	public static (int x, int y, int w, int h) Box(string line)
	{
		var m = Regex.Match(line, @"\((-?\d+),(-?\d+) (-?\d+)x(-?\d+)\)");
		return (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value));
	}

	public static bool Inside((int x, int y, int w, int h) o, int x, int y) { return x >= o.x && x < o.x + o.w && y >= o.y && y < o.y + o.h; }

	static float Depth(string line) { return float.Parse(Regex.Match(line, @"depth (-?[\d.]+)").Groups[1].Value); }

	public static string SavePath(string dir) { return Path.Combine(dir, "AdvancedPlayerPrefs.dat"); }

	// The save store's file: the entry count, then each key and value as a length and UTF-16 units.
	public static Dictionary<string, string> ReadSave(string dir)
	{
		using var r = new BinaryReader(File.OpenRead(SavePath(dir)));
		Func<string> read = () => new string(Enumerable.Range(0, r.ReadInt32()).Select(i => (char)r.ReadUInt16()).ToArray());
		var save = new Dictionary<string, string>();
		for (int n = r.ReadInt32(); n > 0; n--)
			save.Add(read(), read());
		return save;
	}

	public static void WriteSave(string dir, Dictionary<string, string> save)
	{
		using var w = new BinaryWriter(File.Create(SavePath(dir)));
		w.Write(save.Count);
		foreach (string text in save.SelectMany(p => new[] { p.Key, p.Value })) {
			w.Write(text.Length);
			foreach (char c in text) w.Write((ushort)c);
		}
	}

	// A copy of a data folder; with a change, its save is read, changed and written back.
	public static string CopyData(string dir, Action<Dictionary<string, string>> change = null)
	{
		string copy = NewDataPath();
		foreach (string file in Directory.GetFiles(dir))
			File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
		if (change != null) {
			var save = ReadSave(copy);
			change(save);
			WriteSave(copy, save);
		}
		return copy;
	}

	// Sends the commands, the input left open, and waits for the game to end by itself: its exit code, or null.
	public int? Ended(params string[] commands)
	{
		foreach (string command in commands) process.StandardInput.WriteLine(command);
		process.StandardInput.Flush();
		return process.WaitForExit(30000) ? process.ExitCode : null;
	}

	public int Quit()
	{
		process.StandardInput.WriteLine("quit");
		process.StandardInput.Close();
		process.WaitForExit(60000);
		return process.ExitCode;
	}

	public void Dispose()
	{
		if (!process.HasExited) process.Kill();
		process.Dispose();
	}
}
