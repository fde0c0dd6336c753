// Stand-in for the game's server: serves the world over WebSocket on 127.0.0.1. Each connection gets the entity
// definitions, then a frame every 100 ms holding what changed for it. It prints a line when a connection opens or
// closes and for each message it receives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

public class Server
{
	public readonly World world = new World();
	readonly HttpListener listener = new HttpListener();
	readonly Dictionary<Connection, System.Net.WebSockets.WebSocket> sockets = new Dictionary<Connection, System.Net.WebSockets.WebSocket>();
	readonly CancellationTokenSource stop = new CancellationTokenSource();

	public Server(int port)
	{
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Prefixes.Add("http://localhost:" + port + "/");
	}

	public void Start()
	{
		listener.Start();
		Task.Run(Accept);
		Task.Run(Run);
	}

	public void Stop()
	{
		stop.Cancel();
		try
		{
			listener.Close();
		}
		catch (ObjectDisposedException)
		{
			// A connection that the stop closed first; the listener is closed all the same.
		}
	}

	async Task Accept()
	{
		while (!stop.IsCancellationRequested)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			if (!context.Request.IsWebSocketRequest)
			{
				context.Response.StatusCode = 400;
				context.Response.Close();
				continue;
			}
			_ = Task.Run(() => Serve(context));
		}
	}

	async Task Serve(HttpListenerContext context)
	{
		System.Net.WebSockets.WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
		Connection c;
		lock (world.sync)
		{
			c = world.Connect();
			sockets.Add(c, socket);
		}
		Console.WriteLine("Connection " + c.number + " opened");
		byte[] buffer = new byte[1024];
		try
		{
			while (socket.State == WebSocketState.Open && !stop.IsCancellationRequested)
			{
				MemoryStream message = new MemoryStream();
				WebSocketReceiveResult r;
				do
				{
					r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop.Token);
					message.Write(buffer, 0, r.Count);
				} while (!r.EndOfMessage);
				if (r.MessageType == WebSocketMessageType.Close)
					break;
				string said;
				lock (world.sync)
					said = world.Receive(c, message.ToArray());
				Console.WriteLine("Connection " + c.number + ": " + said);
			}
		}
		catch (Exception)
		{
		}
		lock (world.sync)
		{
			world.Disconnect(c);
			sockets.Remove(c);
		}
		socket.Abort();
		Console.WriteLine("Connection " + c.number + " closed");
	}

	async Task Run()
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!stop.IsCancellationRequested)
		{
			await Task.Delay(100);
			List<(System.Net.WebSockets.WebSocket, byte[])> outgoing = new List<(System.Net.WebSockets.WebSocket, byte[])>();
			lock (world.sync)
			{
				world.Tick((float)clock.Elapsed.TotalSeconds);
				clock.Restart();
				foreach (KeyValuePair<Connection, System.Net.WebSockets.WebSocket> pair in sockets)
				{
					Connection c = pair.Key;
					outgoing.Add((pair.Value, c.sentDefinitions ? c.Frame(world.entities.Values) : EntityDef.Definitions()));
					c.sentDefinitions = true;
				}
			}
			foreach ((System.Net.WebSockets.WebSocket socket, byte[] bytes) in outgoing)
			{
				try
				{
					await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, stop.Token);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
