// Replacement of the WebSocket class from Unity's WebSocket sample that Networking uses: Connect() as a coroutine,
// isConnected, Recv() giving the next whole binary message or null, Send and Close. It hands on to
// System.Net.WebSockets.ClientWebSocket; a background task collects the messages.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

public class WebSocket
{
	Uri url;
	ClientWebSocket socket = new ClientWebSocket();
	ConcurrentQueue<byte[]> messages = new ConcurrentQueue<byte[]>();

	public WebSocket(Uri url)
	{
		this.url = url;
	}

	public bool isConnected
	{
		get { return socket.State == WebSocketState.Open; }
	}

	public IEnumerator Connect()
	{
		Task connecting = socket.ConnectAsync(url, CancellationToken.None);
		while (!connecting.IsCompleted)
			yield return 0;
		if (connecting.Status == TaskStatus.RanToCompletion)
			Task.Run(Receive);
	}

	async Task Receive()
	{
		byte[] buffer = new byte[8192];
		try
		{
			while (socket.State == WebSocketState.Open)
			{
				MemoryStream message = new MemoryStream();
				WebSocketReceiveResult r;
				do
				{
					r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					message.Write(buffer, 0, r.Count);
				} while (!r.EndOfMessage);
				if (r.MessageType == WebSocketMessageType.Close)
					break;
				messages.Enqueue(message.ToArray());
			}
		}
		catch (Exception)
		{
		}
		socket.Abort();
	}

	public byte[] Recv()
	{
		byte[] message;
		return messages.TryDequeue(out message) ? message : null;
	}

	public void Send(byte[] buffer)
	{
		try
		{
			socket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
		}
		catch (Exception)
		{
			socket.Abort();
		}
	}

	public void Close()
	{
		if (socket.State == WebSocketState.Open)
			socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
		else
			socket.Abort();
	}
}
