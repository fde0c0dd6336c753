/*
 * Wraps TcpClient around a stored host and port. Connect must succeed before Send or reader is
 * used, because the stream, reader and writer are created only there.
 */
using System;
using System.Net.Sockets;
using UnityEngine;
using System.IO;

public class TcpClientWrapper: TcpClient {

	NetworkStream stream;
	public BinaryReader reader;
	BinaryWriter writer;
	string hostname;
	int port;

	public TcpClientWrapper(String hostname, int port) {
		this.hostname = hostname;
		this.port = port;
	}

	public void Connect() {
		try {
			IAsyncResult result = BeginConnect(hostname, port, null, null);
			// Waits at most three seconds; a timeout or any other error is logged and rethrown as
			// a generic failure.
			bool success = result.AsyncWaitHandle.WaitOne( TimeSpan.FromSeconds( 3 ) );
			if( !success ) {
				throw new Exception( "Failed to connect." );
			}
			// we have connected
			EndConnect(result);

			stream = GetStream ();
			writer = new BinaryWriter(stream);
			reader = new BinaryReader(stream);
		} catch (Exception e) {
			Debug.Log ("Socket error: " + e);
			throw new Exception ("Failed to connect.");
		}
	}

	public void Send(byte[] b) {
		// Writes the raw bytes with no length prefix.
		writer.Write (b);
		writer.Flush ();
	}

	public bool Connected(){
		return base.Connected;
	}
}
