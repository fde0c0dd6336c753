/*
 * Reads values bit by bit from a BinaryReader, taking each byte's most significant bit first, and
 * tracks a cursor counted in bits. The current byte sits in cur while the stream stands one byte
 * past it. get() advances that cursor one bit, and every reader builds on it; position(int) and
 * reset() move it directly. Raw readers take fixed widths. readByte, readShort, readInt, readFloat
 * and the array readers use the length-prefixed form decoded by readCompactedInt.
 */
using System;
using System.IO;
using UnityEngine;

public class BitBuffer
{
	/// <summary>
	/// Order of bits, right to left, least to most significant (Gaffer), 
	/// or left to right, most to least significant (traditional binary)
	/// </summary>//------------[0][1][2][3][4][5][6][7][...]---
	public enum BitOrder
	{
		MOST_TO_LEAST_SIGNIFICANT,  //   0   1   2   3   4   5   6   7  <- bit order
		LEAST_TO_MOST_SIGNIFICANT   //---7---6---5---4---3---2---1---0---
	};

	public static bool printReads = false;

	static byte recurseThreshhold = 5;
	BinaryReader input;
	byte cur;
	int mark;
	int bitPos;
	BitOrder order;
	/// <summary>
	/// Holds 64 characters, so each 6-bit code from readLimitedString maps to one; code 0, the
	/// space, ends the string and so never appears in output.
	/// </summary>
	public static string limitedChars = " 0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ_";
	/// <summary>
	/// Starts 1, 2 as Fibonacci coding needs; bit n of a code adds entry n.
	/// </summary>
	static int[] fibonacciNumbers = { 1, 2, 3, 5, 8, 13, 21, 34, 55, 89, 144, 233, 377, 610, 987, 1597, 2584, 4181, 6765, 10946, 17711, 28657, 46368, 75025, 121393, 196418, 317811, 514229, 832040, 1346269, 2178309, 3524578, 5702887, 9227465 };

	public BitBuffer(BinaryReader input) {
		this.input = input;
		// Pre-loads the first byte, so the stream stands at 1 while position() reports bit 0.
		this.cur = input.ReadByte ();
		this.order = BitOrder.MOST_TO_LEAST_SIGNIFICANT;
		this.mark = -1;
	}

	public long getBytePosition() {
		return input.BaseStream.Position;
	}

	private byte get() {
		// Bits come from the high end, so bitPos 0 masks 0x80; for cur 0xA0 successive calls
		// return 1, 0, 1, 0.
		int rightShiftCount = 7 - bitPos;
		int mask = 1 << rightShiftCount;
		byte bit = (byte) ((cur & mask) >> rightShiftCount);
		bitPos++;
		if (bitPos > 7) //Read next byte
        {
			if (input.BaseStream.Length > input.BaseStream.Position)
            {
				cur = input.ReadByte();
            }
			else input.BaseStream.Position++; //past the end, so position() counts the last byte as read
			bitPos = 0;
		}
		return bit;
	}

	public bool getBit() {
		if (printReads) Debug.Log (position () + " Reading bit");
		return get () == 1;
	}

	public int getByte() {
		if (printReads) Debug.Log (position () + " Reading uncompressed byte");
		int i = (int) get (8);
		if (i < 0) {
			i = 256 + i;
		}
		return i;
	}

	public byte[] getBytes(int count) {
		byte[] result = new byte[count];
		for (int i = 0; i < count; i++) {
			result [i] = (byte) get (8);
		}
		return result;
	}

	public byte[] getBits(int count) {
		byte[] result = new byte[count];
		for (int i = 0; i < count; i++) {
			result [i] = get ();
		}
		return result;
	}

	public Int16 getShort() {
		if (printReads) Debug.Log (position () + " Reading uncompressed short");
		return (Int16)get (16);
	}

	public Int32 getInt() {
		if (printReads) Debug.Log (position () + " Reading uncompressed int");
		return (Int32)get (32);
	}

	public Int32 getInt(int bits) {
		if (printReads) Debug.Log (position () + " Reading uncompressed int(" + bits + ")");
		return (Int32)get (bits);
	}

	public void get(byte[] bits) {
		for (int i = 0; i < bits.Length; i++) {
			bits [i] = get ();
		}
	}

	public long get(int bitCount) {

		if (bitCount > 64)
			throw new Exception("Numbers of type long cannot have more than 64 bits.");

		long result = 0;

		if (order == BitOrder.MOST_TO_LEAST_SIGNIFICANT) 
		{
			// Each bit is appended at the low end: bits 1, 0, 1 give 5.
			for (int i = 0; i < bitCount; i++) 
			{
				result = (result << 1) | get ();
			}
		}
		else if (order == BitOrder.LEAST_TO_MOST_SIGNIFICANT) 
		{
			for (int i = 0; i < bitCount; i++) 
			{
				result |= get () << i;
			}
		}
		return result;
	}

	public BitBuffer SetMark() {
		mark = position ();
		return this;
	}

	public int position() {
		// The stream stands one past the byte in cur, hence the minus one: at bit 3 of byte 2 the
		// stream is at 3, giving 2*8+3 = 19.
		return (int) (input.BaseStream.Position - 1) * 8 + bitPos;
	}

	public int remaining() {
		// Counts bits after the current one: at bit 0 of a 2-byte stream it returns 15.
		return limit () - position () - 1;
	}

	public int limit() {
		return (int) (input.BaseStream.Length * 8);
	}

	public int capacity() {
		return (int) (input.BaseStream.Length * 8);
	}

	private int checkedSize(int size) {
		// Rejects negative lengths and lengths above the bits left, before an array is allocated.
		if (size < 0 || size > limit () - position ())
			throw new Exception ("Array size " + size + " exceeds the remaining data.");
		return size;
	}

	//Not the best way to implement this :(
	public BitBuffer position(int newPosition) {
		// Seeks to byte n/8 and reloads it into cur, leaving the stream one past it as position()
		// expects; 19 gives byte 2, bit 3.
		bitPos = newPosition % 8;
		long newBytePosition = (newPosition - bitPos) / 8;
		input.BaseStream.Position = newBytePosition;
		this.cur = input.ReadByte ();
		return this;
	}

	public BitBuffer reset() {
		if (mark >= 0) {
			position (mark);
		}
		return this;
	}

	private int readCompactedInt(int maxBitsNeeded, bool canGoNegative) {
		if (maxBitsNeeded == 1) throw new Exception ("Did you mean readBit?");
		bool negative = false;
		if (canGoNegative) {
			// A signed value widens by one before sizing its prefix and starts with a sign bit.
			maxBitsNeeded++;
			negative = get () == 1;
		}
		// The prefix holds numBits-1 in ceil(log2(width)) bits. readInt(16): width 17 gives a
		// 5-bit prefix, payload 1 to 32 bits. readInt(32): width 33 gives 6, above the threshold,
		// so the count is itself compact: a 3-bit prefix, then 1 to 8 bits, plus one.
		int number = (int) Math.Ceiling(log2 (maxBitsNeeded));
		int numBits = 0;
		if (number > recurseThreshhold) {
			numBits = readCompactedInt (number, false) + 1;
		} else {
			numBits = (int) get (number) + 1;
		}
		int result = (int) get (numBits);
		if (negative) {
			// Negatives store magnitude minus one, so sign 1 with payload 0 is -1 and zero has a
			// single form.
			return (-result) - 1;
		}
		return result;			
	}

	public static double log2( int n ) 
	{ 
		return Math.Log(n) / Math.Log(2); 
	}

	private int read(int numBits) {
		return readCompactedInt (numBits, true);
	}

	public byte readByte(int numBits) {
		if (printReads) Debug.Log (position () + " Reading byte(" + numBits + ")");
		return (byte) read (numBits);
	}

	public Int16 readShort(int numBits) {
		if (printReads) Debug.Log (position () + " Reading short(" + numBits + ")");
		return (Int16) read(numBits);
	}

	public Int32 readInt(int numBits) {
		if (printReads) Debug.Log (position () + " Reading int(" + numBits + ")");
		return read (numBits);
	}

	public float readFloat(int numBits) {
		if (printReads) Debug.Log (position () + " Reading float(" + numBits + ")");
		return intToFloat (read(numBits));
	}

	public byte[] readByteArray() {
		return readByteArray (32);
	}

	public byte[] readByteArray(int bitsNeeded) {
		if (printReads) Debug.Log (position () + " Reading byteArray(" + bitsNeeded + ")");
		// The length is an unsigned compact int; each element follows as a raw 8-bit byte.
		int size = checkedSize (readCompactedInt (bitsNeeded, false));
		byte[] result = new byte[size];
		for (int i = 0; i < result.Length; i++) {
			result [i] = (byte) getByte ();
		}
		return result;
	}

	public int[] readIntArray() {
		return readIntArray (32);
	}

	public int[] readIntArray(int bitsNeeded) {
		if (printReads) Debug.Log (position () + " Reading intArray(" + bitsNeeded + ")");
		int size = checkedSize (readCompactedInt (bitsNeeded, false));
		int[] result = new int[size];
		for (int i = 0; i < result.Length; i++) {
			result [i] = readCompactedInt (32, true);
		}
		return result;
	}

	public bool[] readBitArray() {
		return readBitArray (32);
	}

	public bool[] readBitArray(int bitsNeeded) {
		if (printReads) Debug.Log (position () + " Reading bitArray(" + bitsNeeded + ")");
		int size = checkedSize (readCompactedInt (bitsNeeded, false));
		bool[] result = new bool[size];
		for (int i = 0; i < result.Length; i++) {
			result [i] = (getBit ());
		}
		return result;
	}

	public string readString() {
		string result = string.Empty;
		int next = getByte ();
		// A zero byte ends the string and is consumed; each other byte becomes one char of code 1
		// to 255.
		while (next != 0) {
			result += (char) next;
			next = getByte ();
		}
		return result;
	}

	public string readLimitedString() {
		string result = string.Empty;
		int next = (int) get (6);
		while (next != 0) {
			result += limitedChars [next];
			next = (int) get (6);
		}
		return result;
	}

	public static int floatToInt(float f) {
		return f.GetHashCode();
	}

	public static float intToFloat(int i) {
		return BitConverter.ToSingle(BitConverter.GetBytes(i), 0);
	}

	static int highestFibonacciNumberLessThanOrEqualTo(int number) {
		// Returns an index, not a value: 10 stops at 13, index 5, and returns 4, whose value is 8;
		// numbers at or above the last entry return the last index.
		for (int i = 1; i < fibonacciNumbers.Length; i++) {
			if (fibonacciNumbers [i] > number) {
				return i - 1;
			}
		}
		return fibonacciNumbers.Length - 1;
	}

	public int readFibonacci() {
		if (printReads) Debug.Log (position () + " Reading Fibonacci");
		int pos = 0;
		int sum = 0;
		bool lastBit = false;
		while (true) {
			// Two 1-bits in a row end the code and the second adds nothing: bits 1, 0, 1, 1 add 1
			// and 3 and return 4.
			if (getBit ()) {
				if (lastBit) {
					return sum;
				}
				sum += fibonacciNumbers [pos];
				lastBit = true;
			} else {
				lastBit = false;
			}
			pos++;
		}
	}
}
