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
		Match m = Regex.Match(line, @"\((-?\d+),(-?\d+) (\d+)x(\d+)\)");
		int x = int.Parse(m.Groups[1].Value), y = int.Parse(m.Groups[2].Value);
		int w = int.Parse(m.Groups[3].Value), h = int.Parse(m.Groups[4].Value);
		return (x + w / 2) + " " + (y + h / 2);
	}

	public List<string> Tap(string text, int frames = 30) { return Do("tap " + Centre(text), "frames " + frames); }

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
