// Part of the game server stand-in: writes bits most significant first, exactly as the client's BitBuffer reads
// them, with field widths computed by BitBuffer.log2 itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

public class BitWriter
{
	List<byte> bytes = new List<byte>();
	int bitCount;

	public void WriteBit(bool bit)
	{
		if (bitCount % 8 == 0)
			bytes.Add(0);
		if (bit)
			bytes[bytes.Count - 1] |= (byte)(0x80 >> (bitCount % 8));
		bitCount++;
	}

	public void WriteBits(long value, int count)
	{
		for (int i = count - 1; i >= 0; i--)
			WriteBit(((value >> i) & 1) == 1);
	}

	/// <summary>The compact int that BitBuffer.readInt/readShort/readByte(width) reads; unsigned for the nested bit count.</summary>
	public void WriteCompact(int value, int width, bool signed)
	{
		if (signed)
		{
			width++;
			WriteBit(value < 0);
			if (value < 0)
				value = -value - 1;
		}
		int lengthBits = (int)Math.Ceiling(BitBuffer.log2(width));
		int count = Math.Max(1, 32 - BitOperations.LeadingZeroCount((uint)value));
		if (lengthBits > 5)
			WriteCompact(count - 1, lengthBits, false);
		else
			WriteBits(count - 1, lengthBits);
		WriteBits(value, count);
	}

	public void WriteInt(int value, int width) { WriteCompact(value, width, true); }

	public void WriteString(string s)
	{
		foreach (char c in s)
			WriteBits(c, 8);
		WriteBits(0, 8);
	}

	public void WriteLimitedString(string s)
	{
		foreach (char c in s)
			WriteBits(BitBuffer.limitedChars.IndexOf(c), 6);
		WriteBits(0, 6);
	}

	/// <summary>The message as the client reads it: an int32 length, then the bytes.</summary>
	public byte[] ToMessage()
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write(bytes.Count);
		writer.Write(bytes.ToArray());
		return stream.ToArray();
	}
}
