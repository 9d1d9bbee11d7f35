// The start: `dotnet run --project example [-- --data FOLDER]`, then commands on standard input (see README).
using System;
using System.IO;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "strategy-game");
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--data") data = args[i + 1];
			Directory.CreateDirectory(data);
			Start.BuildScene(data);
			string line;
			while ((line = Console.In.ReadLine()) != null && Start.Command(line, Console.Out)) { }
			return UnityEngine.EngineHost.ExceptionCount > 0 ? 1 : 0;
		}
	}
}
