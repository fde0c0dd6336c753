using System;
using System.IO;
using System.Text;

/// <summary>
/// Builds the message that Networking.send sends: each argument in order, little-endian, strings as ASCII bytes
/// ended by a 0 byte.
/// </summary>
public class NetworkingUtility
{
	public static byte[] bytesFromParams(params object[] args) {
		using (MemoryStream stream = new MemoryStream())
		using (BinaryWriter writer = new BinaryWriter(stream)) {
			foreach (object o in args) {
				if (o is byte) writer.Write((byte)o);
				else if (o is short) writer.Write((short)o);
				else if (o is int) writer.Write((int)o);
				else if (o is float) writer.Write((float)o);
				else if (o is bool) writer.Write((bool)o);
				else if (o is string) {
					writer.Write(Encoding.ASCII.GetBytes((string)o));
					writer.Write((byte)0);
				}
				else throw new ArgumentException("Cannot send " + o);
			}
			writer.Flush();
			return stream.ToArray();
		}
	}
}
