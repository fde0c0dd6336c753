using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The scene that the example builds, against the server stand-in started in this process on a free port, with a
/// PlayerPrefs file of its own. The bot holds its fire unless a test asks for it.
/// </summary>
public sealed class Game : IDisposable
{
	public Server server;
	public readonly Scene scene;
	readonly TextWriter console = Console.Out;
	readonly StringWriter output = new StringWriter();
	readonly string prefs = Path.GetTempFileName();

	public Game(string prefsText = "")
	{
		File.WriteAllText(prefs, prefsText);
		PlayerPrefs.path = prefs;
		Engine.Quit();
		// Unity starts each run with fresh statics; these would still hold an earlier scene's subscribers, objects and
		// input.
		foreach (Type t in typeof(Networking).Assembly.GetTypes())
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
					f.SetValue(null, null);
		GameNetworkLogic.playing = false;
		JoystickController.CurrentControls.Clear();
		Input.currentTouches.Clear();

		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = new Server(port);
		server.world.botFiresEvery = float.MaxValue;
		server.Start();
		Console.SetOut(TextWriter.Synchronized(output));
		scene = new Scene("localhost", port);
	}

	public string Output { get { return output.ToString(); } }

	public int Count(string text) { return Output.Split('\n').Count(l => l.Contains(text)); }

	public void Until(Func<bool> done, float seconds = 10)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
			Engine.Frame();
			Thread.Sleep(10);
		}
	}

	public void Wait(float seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		Until(() => clock.Elapsed.TotalSeconds >= seconds, seconds + 1);
	}

	public static bool Shown(string name) { return GameObject.Find(name) != null; }

	public static string TextOf(string name) { return GameObject.Find(name).GetComponentInChildren<Text>().text; }

	/// <summary>Until Play is on and the world's first frame is in (Play turns on before it comes).</summary>
	public void Connect()
	{
		Until(() => Shown("Play") && GameObject.Find("Play").GetComponent<Button>().interactable && GameNetworkLogic.instance.gameObjects.Count > 0);
	}

	/// <summary>Name, Play, the tutorial when it shows, until our tank plays and has started.</summary>
	public Tank Play(string name = "Ann")
	{
		Connect();
		scene.Run("name " + name);
		scene.Click("Play");
		if (Shown("Tutorial"))
			scene.Click("Tutorial");
		Until(() => GameNetworkLogic.playing && PlayerController.instance.tank != null);
		Wait(0.1f);
		return PlayerController.instance.tank.GetComponent<Tank>();
	}

	/// <summary>Our tank and its PlayerState on the server: the one playing, as every connection has a tank.</summary>
	public (Entity tank, Entity state) Ours()
	{
		Entity state = server.world.entities.Values.First(e => e.def.name == "PlayerState" && (bool)e["playing"]);
		return (server.world.entities[(int)state["myID"]], state);
	}

	/// <summary>What the server's rule does when a bullet reaches our tank.</summary>
	public void Kill()
	{
		lock (server.world.sync)
		{
			Ours().tank["isDead"] = true;
			Ours().state["playing"] = false;
		}
		Until(() => Shown("PregameWindow"));
	}

	public void Dispose()
	{
		Engine.Quit();
		server.Stop();
		Console.SetOut(console);
		File.Delete(prefs);
	}
}
