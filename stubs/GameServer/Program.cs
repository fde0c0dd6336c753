// Stand-in for the game's server: start it, then the game. Its port is a setting: --port N (default 5003).
using System;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		int port = 5003;
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--port")
				port = int.Parse(args[i + 1]);
		new Server(port).Start();
		Console.WriteLine("Game server stand-in listening on ws://127.0.0.1:" + port);
		Thread.Sleep(Timeout.Infinite);
	}
}
