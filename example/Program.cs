// The host's part, which Unity does for the real game: builds the scene, runs frames about 60 times a second and,
// between frames, the player's typed commands. Settings from the environment: TANK_SERVER_HOST (default
// localhost), TANK_SERVER_PORT (default 5003), TANK_PREFS (the PlayerPrefs file, default playerprefs.txt).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
	static string Setting(string name, string otherwise)
	{
		return Environment.GetEnvironmentVariable(name) ?? otherwise;
	}

	public static void Main()
	{
		PlayerPrefs.path = Setting("TANK_PREFS", "playerprefs.txt");
		Scene scene = new Scene(Setting("TANK_SERVER_HOST", "localhost"), int.Parse(Setting("TANK_SERVER_PORT", "5003")));
		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() => {
			for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
				lines.Add(line);
			lines.Add("quit");
		}) { IsBackground = true }.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double waitUntil = 0;
		bool running = true;
		while (running)
		{
			double frameStart = clock.Elapsed.TotalMilliseconds;
			Engine.Frame();
			string line;
			while (running && clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out line))
			{
				if (line.StartsWith("wait "))
					waitUntil = clock.Elapsed.TotalSeconds + double.Parse(line.Substring(5), CultureInfo.InvariantCulture);
				else
					running = scene.Run(line);
			}
			int rest = (int)(1000 / 60.0 - (clock.Elapsed.TotalMilliseconds - frameStart));
			if (rest > 0)
				Thread.Sleep(rest);
		}
		Engine.Quit();
	}
}
