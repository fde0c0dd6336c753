using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Holds one entity's values in its PropertyClassification's order. types[i] picks the handler that
/// decodes value i and supplies its default.
/// </summary>
public class Properties {
	//properties encoded byte sizes
	public const byte BYTE=0;
	public const byte SHORT=1;
	public const byte INT=2;
	public const byte FLOAT=3;
	public const byte FLOAT1DP=4;
	public const byte FLOAT2DP=5;
	public const byte FLOAT3DP=6;
	public const byte VECTOR2=7;
	public const byte VECTOR3=8;
	public const byte STRING=9;
	public const byte VECTOR2_1DP=10;
	public const byte VECTOR2_2DP=11;
	public const byte VECTOR2_3DP=12;
	public const byte VECTOR3_1DP=13;
	public const byte VECTOR3_2DP = 14;
	public const byte VECTOR3_3DP = 15;
	public const byte BOOLEAN = 16;
	public const byte BYTEARRAY = 17;
	/// <summary>
	/// Type codes are indexes into handlers below, so each code must equal its handler's position.
	/// 18 is the null slot, and no property may use it.
	/// </summary>
	public static byte INTARRAY = 19;
	public static byte BOOLARRAY = 20;
	public static byte BYTE2DARRAY = 21;
	public static byte SHORT2DARRAY = 22;
	public static byte SPARSEBYTE3DARRAY = 23;

	//properties bit sizes
	public const byte BYTE_DEFAULT_SIZE=8;
	public const byte SHORT_DEFAULT_SIZE=16;
	public const byte INT_DEFAULT_SIZE=32;
	public const byte FLOAT_DEFAULT_SIZE=32;
	public const byte FLOAT1DP_DEFAULT_SIZE=32;
	public const byte FLOAT2DP_DEFAULT_SIZE=32;
	public const byte FLOAT3DP_DEFAULT_SIZE=32;
	public const byte VECTOR2_DEFAULT_SIZE=32;
	public const byte VECTOR3_DEFAULT_SIZE=32;
	public const byte STRING_DEFAULT_SIZE=0;
	public const byte VECTOR2_1DP_DEFAULT_SIZE=32;
	public const byte VECTOR2_2DP_DEFAULT_SIZE=32;
	public const byte VECTOR2_3DP_DEFAULT_SIZE=32;
	public const byte VECTOR3_1DP_DEFAULT_SIZE=32;
	public const byte VECTOR3_2DP_DEFAULT_SIZE=32;
	public const byte VECTOR3_3DP_DEFAULT_SIZE=32;
	public const byte BOOLEAN_DEFAULT_SIZE = 0;
	public const byte BYTEARRAY_DEFAULT_SIZE = 0;
	public static byte INTARRAY_DEFAULT_SIZE = 0;
	public static byte BOOLARRAY_DEFAULT_SIZE = 0;
	public static byte BYTE2DARRAY_DEFAULT_SIZE = 0;
	public static byte SHORT2DARRAY_DEFAULT_SIZE = 0;
	public static byte SPARSEBYTE3DARRAY_DEFAULT_SIZE = 0;

	public PropertyClassification pc;
	//properties values
	private object[] properties;

	//for get the sending may be done before applying defaults. in that case, the sender should use the default values and encode those, since the target is expecting to decode from defaults + applied changes
	static TypeHandler[] handlers = new TypeHandler[] {
		new ByteHandler(),
		new ShortHandler(),
		new IntHandler(),
		new FloatHandler(),
		new Float1DPHandler(),
		new Float2DPHandler(),
		new Float3DPHandler(),
		new Vector2Handler(),
		new Vector3Handler(),
		new StringHandler(),
		new Vector2_1DPHandler(),
		new Vector2_2DPHandler(),
		new Vector2_3DPHandler(),
		new Vector3_1DPHandler(),
		new Vector3_2DPHandler(),
		new Vector3_3DPHandler(),
		new BooleanHandler(),
		new ByteArrayHandler(),
		null,
		new IntArrayHandler(),
		new BoolArrayHandler(),
		new Byte2DArrayHandler(),
		new Short2DArrayHandler(),
		new SparseByte3DArrayHandler()
	};

	/// <summary>
	/// Each property starts at the classification's default, or the handler's zero value when that
	/// default is null. Deltas read later are added to this base.
	/// </summary>
	public Properties (PropertyClassification pc) {
		if (pc==null) {
			Debug.Log("NULL CLASSIFICATION!");
		}
		this.pc = pc;
		// There is one slot per declared type, so defaultValues and propertyNames must be at least
		// as long as types.
		properties = new object[pc.types.Length];
		for (int i = 0; i < properties.Length; i++) {
			properties[i] = pc.defaultValues[i] != null ? pc.defaultValues[i] : handlers[pc.types[i]].getDefault();
		}
	}

	//sets a value based on propert classification for generic purposes
	public static object getValue(byte type, BitBuffer bb, byte bitsNeeded) {
		// Applies the delta to null, so numeric types come out as the raw decoded value added to
		// zero.
		return handlers[type].ApplyDelta(bb, null, bitsNeeded);
	}

	public static object getDefault(byte type) {
		return handlers[type].getDefault();
	}


	/**
	 * THE FOLLOWING SECTION OF THE CLASS IS USER-ORIENTED CODE THAT ALLOWS PROPERTY VALUES TO BE SET AND GOTTEN
	 */
	public void set(string propertyName, object newValue) {
		// An unknown name gives index -1, which throws IndexOutOfRangeException here and in the
		// getters. Use contains first.
		properties[pc.NameToIndex(propertyName)] = newValue;
	}

	public bool contains(string propertyName) {
		return pc.NameToIndex(propertyName)>=0;
	}

	//applies the standard movement rules to whichever of the known properties this entity has
	public bool applyDefaultRules() {
		bool changed = false;
		if (contains("acceleration")) {
			set("velocity", getVector2("velocity") + getVector2("acceleration"));
			changed = true;
		}
		if (contains("mapRadiusDecay")) {
			set("mapRadius", getFloat("mapRadius") - getFloat("mapRadiusDecay"));
			changed = true;
		}
		if (contains("drag")) {
			set("velocity", getVector2("velocity") * getFloat("drag"));
			changed = true;
		}
		if (contains("velocity")) {
			set("position", getVector2("position") + getVector2("velocity"));
			changed = true;
		}
		if (contains("targetPosition")) {
			Vector2 target = getVector2("targetPosition");
			Vector2 offset = target - getVector2("position");
			float moveSpeed = getFloat("moveSpeed");
			// Snaps to the target when it is within one step, so it never overshoots. Comparing
			// squared lengths avoids a square root. For example, moveSpeed 2 and offset (1,1) give
			// 2 < 4, so position becomes the target.
			if (offset.sqrMagnitude < moveSpeed * moveSpeed) {
				set("position", target);
			} else {
				set("position", getVector2("position") + offset.normalized * moveSpeed);
			}
			changed = true;
		}
		return changed;
	}

	//reads a changed flag per property, and applies the delta for each property that changed
	public void applyBitDeltas(BitBuffer bb) {
		// The stream holds one changed bit per property in classification order, each followed
		// directly by that property's delta. Writer and reader must agree on that order.
		for (int i = 0; i < properties.Length; i++) {
			bool changed = bb.getBit();
			GameInstance.debugPrint(bb.position() + " " + pc.entityName + "." + pc.propertyNames[i] + " changed? " + changed);
			if (changed) {
				try {
					properties[i] = handlers[pc.types[i]].ApplyDelta(bb, properties[i], pc.bitsNeeded[i]);
				} catch (Exception e) {
					// The rethrow names the entity and property that failed and appends the
					// original exception text.
					throw new Exception("Unable to set " + pc.entityName + "." + pc.propertyNames[i] + "!\n" + e);
				}
				GameInstance.debugPrint(bb.position() + " " + pc.propertyNames[i] + " -> " + properties[i] + " using " + handlers[pc.types[i]]);
			}
		}
	}


	public string getString(string propertyName) {
		return stringOrDefault (properties [pc.NameToIndex (propertyName)]);
	}

	public byte getByte(string propertyName) {
		return byteOrDefault (properties [pc.NameToIndex (propertyName)]);
	}

	public short getShort(string propertyName) {
		return shortOrDefault (properties [pc.NameToIndex (propertyName)]);
	}

	public int getInt(string propertyName) {
		return intOrDefault (properties [pc.NameToIndex (propertyName)]);
	}

	public float getFloat(string propertyName) {
		return floatOrDefault(properties [pc.NameToIndex (propertyName)]);
	}

	public Vector2 getVector2(string propertyName) {
		return vector2OrDefault (properties [pc.NameToIndex (propertyName)]);
	}

	//with this, objects that have Vector3 positions as their base can easily have the logic on that rather than vectors used directly
	public Vector3 getVector2AsVector3(string propertyName) {
		Vector2 v2 = vector2OrDefault (properties [pc.NameToIndex (propertyName)]);
		return new Vector3 (v2.x, v2.y, 0);
	}

	/// <summary>
	/// The extra argument becomes the z component; x and y come from the stored Vector2.
	/// </summary>
	public Vector3 getVector2AsVector3(string propertyName, float y) {
		Vector2 v2 = vector2OrDefault(properties[pc.NameToIndex(propertyName)]);
		return new Vector3(v2.x, v2.y, y);
	}

	public Vector3 getVector3(string propertyName) {
		return vector3OrDefault (properties [pc.NameToIndex (propertyName)]);
	}

	public Vector3 getVector3From2Dor3D(string propertyName, float substituteIf2D) {
		// Decides by the declared type, not the stored value, so any 2D property gets
		// substituteIf2D as its z.
		return (new byte[]{Properties.VECTOR2, Properties.VECTOR2_1DP, Properties.VECTOR2_2DP, Properties.VECTOR2_3DP}).Contains(this.pc.types[this.pc.NameToIndex(propertyName)]) ? this.getVector2AsVector3(propertyName, substituteIf2D) : this.getVector3(propertyName);
	}

	/// <summary>
	/// Unlike the other getters, an unknown name logs a warning and returns false instead of
	/// throwing.
	/// </summary>
	public bool getBoolean(string propertyName) {
		int propIndex = pc.NameToIndex (propertyName);
		if (propIndex == -1) {
			Debug.Log("Warning: No field: "+ pc.entityName + "." +propertyName);
			return false;
		}
		return booleanOrDefault (properties [propIndex]);
	}

	public byte[] getByteArray(string propertyName) {
		return byteArrayOrDefault (properties [pc.NameToIndex (propertyName)]);
	}

	public int[] getIntArray(string propertyName) {
		return intArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
	}

	public bool[] getBoolArray(string propertyName) {
		return boolArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
	}

	public byte2DArray getByte2DArray(string propertyName) {
		return byte2DArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
	}

	public short2DArray getShort2DArray(string propertyName) {
		return ushort2DArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
	}

	public sparseByte3DArray getSparseByte3DArray(string propertyName) {
		return sparseByte3DArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
	}

	/// <summary>
	/// ApplyDelta reads one encoded change from bb and builds the new value from val, where null
	/// means no value yet. getDefault is used when no default is configured.
	/// </summary>
	private interface TypeHandler {
		object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded);
		object getDefault();
	}

	private class ByteHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// The byte sum wraps modulo 256, so 250 + 10 gives 4.
			return (byte)(byteOrDefault(val)+bb.readByte(bitsNeeded));
		}
		public object getDefault() { return (byte) 0;}
	}

	/// <summary>
	/// Unboxing needs the stored object to be exactly a byte; a boxed int throws
	/// InvalidCastException. The same holds for every OrDefault helper.
	/// </summary>
	private static byte byteOrDefault(object v) {return (byte)(v != null ? (byte)v : 0);}
	private class ShortHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return (short)(shortOrDefault(val)+bb.readShort(bitsNeeded));
		}
		public object getDefault() { return (short) 0;}
	}
	private static short shortOrDefault(object v) {return (short)(v != null ? (short)v : 0);}
	private class IntHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return intOrDefault(val)+bb.readInt(bitsNeeded);
		}
		public object getDefault() { return 0;}
	}
	private static int intOrDefault(object v) {return v != null ? (int)v : 0;}
	private class FloatHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return floatOrDefault(val)+bb.readFloat(bitsNeeded);
		}
		public object getDefault() { return (float)0;}
	}
	private static float floatOrDefault(object v) {return v != null ? (float)v : 0;}
	private class Float1DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// Fixed point in tenths, so a read of 25 adds 2.5. The 2DP and 3DP handlers use
			// hundredths and thousandths.
			return floatOrDefault(val)+(bb.readInt(bitsNeeded)/10f);
		}
		public object getDefault() { return 0f;}
	}
	private class Float2DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return floatOrDefault(val)+(bb.readInt(bitsNeeded)/100f);
		}
		public object getDefault() { return 0f;}
	}
	private class Float3DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return floatOrDefault(val)+(bb.readInt(bitsNeeded)/1000f);
		}
		public object getDefault() { return 0f;}
	}
	private class Vector2Handler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// Each component has its own presence bit, and an absent one adds 0. Arguments are
			// evaluated left to right, so x's bit and value are read before y's.
			return new Vector2(vector2OrDefault(val, 0)+(bb.getBit() ? bb.readFloat(bitsNeeded) : 0),
							   vector2OrDefault(val, 1)+(bb.getBit() ? bb.readFloat(bitsNeeded) : 0));
		}
		public object getDefault() { return new Vector2(0,0);}
	}
	private static Vector2 vector2OrDefault(object v) {return v != null ? (Vector2)v : new Vector2(0,0);}
	private static float vector2OrDefault(object v, int index) {
		return v == null ? 0 : (index == 0 ? ((Vector2)v).x : ((Vector2)v).y);
	}
	private class Vector3Handler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// Same layout as Vector2Handler, read in x, y, z order.
			return new Vector3(vector3OrDefault(val, 0)+(bb.getBit() ? bb.readFloat(bitsNeeded) : 0),
							   vector3OrDefault(val, 1)+(bb.getBit() ? bb.readFloat(bitsNeeded) : 0),
							   vector3OrDefault(val, 2)+(bb.getBit() ? bb.readFloat(bitsNeeded) : 0));
		}
		public object getDefault() { return new Vector3(0,0,0);}
	}
	private static Vector3 vector3OrDefault(object v) {return v != null ? (Vector3)v : new Vector3(0,0,0);}
	private static float vector3OrDefault(object v, int index) {
		return v == null ? 0 : (index == 0 ? ((Vector3)v).x : index == 1 ? ((Vector3)v).y : ((Vector3)v).z);
	}
	private class Vector2_1DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// For each component, a presence bit then an integer in tenths, so 15 adds 1.5.
			return new Vector2(vector2OrDefault(val, 0)+(bb.getBit() ? (bb.readInt(bitsNeeded)/10f) : 0),
							   vector2OrDefault(val, 1)+(bb.getBit() ? (bb.readInt(bitsNeeded)/10f) : 0));
		}
		public object getDefault() { return new Vector2(0,0);}
	}
	private class Vector2_2DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return new Vector2(vector2OrDefault(val, 0)+(bb.getBit() ? (bb.readInt(bitsNeeded)/100f) : 0),
							   vector2OrDefault(val, 1)+(bb.getBit() ? (bb.readInt(bitsNeeded)/100f) : 0));
		}

		public object getDefault() { return new Vector2(0,0);}
	}
	private class Vector2_3DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return new Vector2(vector2OrDefault(val, 0)+(bb.getBit() ? (bb.readInt(bitsNeeded)/1000f) : 0),
							   vector2OrDefault(val, 1)+(bb.getBit() ? (bb.readInt(bitsNeeded)/1000f) : 0));
		}
		public object getDefault() { return new Vector2(0,0);}
	}
	private class Vector3_1DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return new Vector3(vector3OrDefault(val, 0)+(bb.getBit() ? (bb.readInt(bitsNeeded)/10f) : 0),
							   vector3OrDefault(val, 1)+(bb.getBit() ? (bb.readInt(bitsNeeded)/10f) : 0),
							   vector3OrDefault(val, 2)+(bb.getBit() ? (bb.readInt(bitsNeeded)/10f) : 0));
		}

		public object getDefault() { return new Vector3(0,0,0);}
	}
	private class Vector3_2DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return new Vector3(vector3OrDefault(val, 0)+(bb.getBit() ? (bb.readInt(bitsNeeded)/100f) : 0),
							   vector3OrDefault(val, 1)+(bb.getBit() ? (bb.readInt(bitsNeeded)/100f) : 0),
							   vector3OrDefault(val, 2)+(bb.getBit() ? (bb.readInt(bitsNeeded)/100f) : 0));
		}
		public object getDefault() { return new Vector3(0,0,0);}
	}
	private class Vector3_3DPHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return new Vector3(vector3OrDefault(val, 0)+(bb.getBit() ? (bb.readInt(bitsNeeded)/1000f) : 0),
							   vector3OrDefault(val, 1)+(bb.getBit() ? (bb.readInt(bitsNeeded)/1000f) : 0),
							   vector3OrDefault(val, 2)+(bb.getBit() ? (bb.readInt(bitsNeeded)/1000f) : 0));
		}
		public object getDefault() { return new Vector3(0,0,0);}
	}
	private class StringHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// Strings are replaced whole rather than added to the previous value.
			return bb.readString();
		}
		public object getDefault() { return string.Empty;}
	}
	private static string stringOrDefault(object v) {return v != null ? (string)v : string.Empty;}
	private class BooleanHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// A boolean change carries no payload bits. The changed flag alone means toggle, so
			// true becomes false.
			return !booleanOrDefault (val);
		}
		public object getDefault() { return false;}
	}

	private static bool booleanOrDefault(object v) {
		return v != null ? (bool)v : false;
	}

	private class ByteArrayHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			// Arrays of this kind are replaced whole with what the buffer holds.
			return bb.readByteArray ();
		}
		public object getDefault() { return new byte[]{};}
	}

	private static byte[] byteArrayOrDefault(object v) {return v != null ? (byte[])v : new byte[0];}

	private class IntArrayHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return bb.readIntArray ();
		}
		public object getDefault() { return new int[]{};}
	}

	private static int[] intArrayOrDefault(object v) {return v != null ? (int[])v : new int[0];}

	private class BoolArrayHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			return bb.readBitArray ();
		}
		public object getDefault() { return new bool[]{};}
	}

	private static bool[] boolArrayOrDefault(object v) {return v != null ? (bool[])v : new bool[0];}

	private static byte2DArray byte2DArrayOrDefault(object v) {return v != null ? (byte2DArray)v : new byte2DArray();}

	private static short2DArray ushort2DArrayOrDefault(object v) {return v != null ? (short2DArray)v : new short2DArray();}

	private static sparseByte3DArray sparseByte3DArrayOrDefault(object v) {return v != null ? (sparseByte3DArray)v : new sparseByte3DArray();}

	private class Byte2DArrayHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			byte2DArray v;
			//if val is null, then we know we are creating for the first time. otherwise, apply incremental updates.
			if (val != null && ((byte2DArray)val).data.GetLength (0) > 0) {
					v = (byte2DArray)val;
					// latestChanges holds only this delta's writes, so it is cleared first.
					v.latestChanges.Clear ();
					// The loop stops once this many units of remaining() have been consumed, not
					// at a terminator.
					int bytesWrittenPos = bb.readInt(32); //get the amount of data written
					int remainingWhenTerminates = bb.remaining() - bytesWrittenPos; //mark the position where the loop is supposed to terminate
					// Bits per cell index: a 10 x 20 array has 200 cells and needs ceil(log2 200)
					// = 8 bits.
					int log2ArrayCount = (int)Math.Ceiling(BitBuffer.log2(v.data.GetLength(0)*v.data.GetLength(1))); //get the number of bits necessary to specify a 2D array position
					while (bb.remaining() > remainingWhenTerminates) { //if it is data thats still left (indicating no end marker)
						int block = bb.getInt(log2ArrayCount); //get the position in the 2D array
						// Indexes are x-fastest, so block = x + y * width. With width 10, block 23
						// gives x 3, y 2.
						int x = block % v.data.GetLength (0); //X is based on the length of the first dimension
						int y = block / v.data.GetLength (0); //y is based on the length of the second dimension
						byte newBlock = (byte)bb.getByte (); //get the new value to be stored at this point in the array
						v.data [x, y] = newBlock; //update the array value
						v.latestChanges.Add (new byte2DArray.byteChange { x = x, y = y, value = newBlock }); //track the change to the array
					}
			} else {
				//depending on how we organize the message, we might put the array sizes outside, or not even have an array handler unless it has already been created
				//but, in this method we already support resizing, so its the same code for a create or resize.
				//but, the move appropriate approach would to have the resize handled completely differently
				//note: the above is done for intarray
				int s1 = bb.readInt(32);
				int s2 = bb.readInt(32);
				v = new byte2DArray ();
				v.data = new byte[s1, s2];
				// The full dump uses the same x-fastest order as the sparse indexes.
				for (int I = 0; I < s1 * s2; I++){
					v.data [I % s1, I / s1] = (byte)bb.getByte ();
				}
			}
			return v;
		}
		public object getDefault() { return new byte2DArray();}
	}



	private class Short2DArrayHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			short2DArray v;
			//if val is null, then we know we are creating for the first time. otherwise, apply incremental updates.
			if (val != null && ((short2DArray)val).data.GetLength (0) > 0) {
				v = (short2DArray)val;
				// Same framing as Byte2DArrayHandler, but values are read with getShort.
				v.latestChanges.Clear ();
				int bytesWrittenPos = bb.readInt(32); //get the amount of data written
				int remainingWhenTerminates = bb.remaining() - bytesWrittenPos; //mark the position where the loop is supposed to terminate
				int log2ArrayCount = (int)Math.Ceiling(BitBuffer.log2(v.data.GetLength(0)*v.data.GetLength(1))); //get the number of bits necessary to specify a 2D array position
				while (bb.remaining() > remainingWhenTerminates) { //if it is data thats still left (indicating no end marker)
					int block = bb.getInt(log2ArrayCount); //get the position in the 2D array
					int x = block % v.data.GetLength (0); //X is based on the length of the first dimension
					int y = block / v.data.GetLength (0); //y is based on the length of the second dimension
					// The cast reinterprets the bits, so -1 is stored as 65535.
					ushort newBlock = (ushort)bb.getShort (); //get the new value to be stored at this point in the array
					v.data [x, y] = newBlock; //update the array value
					v.latestChanges.Add (new short2DArray.shortChange { x = x, y = y, value = newBlock }); //track the change to the array
				}
			} else {
				//depending on how we organize the message, we might put the array sizes outside, or not even have an array handler unless it has already been created
				//but, in this method we already support resizing, so its the same code for a create or resize.
				//but, the move appropriate approach would to have the resize handled completely differently
				//note: the above is done for intarray
				int s1 = bb.readInt(32);
				int s2 = bb.readInt(32);
				v = new short2DArray ();
				v.data = new ushort[s1, s2];
				for (int I = 0; I < s1 * s2; I++){
					v.data [I % s1, I / s1] = (ushort)bb.getShort ();
				}
			}
			return v;
		}
		public object getDefault() { return new short2DArray();}
	}



	/// <summary>
	/// One entry of the voxel instruction list: a block value that fills the next length filled
	/// cells.
	/// </summary>
	private class blockStretch {
		public int length;
		public byte block;
	}

	private class SparseByte3DArrayHandler : TypeHandler {
		public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded) {
			sparseByte3DArray v;
			//if val is null, then we know we are creating for the first time. otherwise, apply incremental updates.
			if (val != null && ((sparseByte3DArray)val).info.data != null && ((sparseByte3DArray)val).info.data.GetLength (0) > 0) {
				v = (sparseByte3DArray)val;
				int bytesWrittenPos = bb.readInt(32); //get the amount of data written
				int remainingWhenTerminates = bb.remaining() - bytesWrittenPos; //mark the position where the loop is supposed to terminate
				// For example, 4 x 4 x 4 = 64 cells needs 6 bits per index.
				int log2ArrayCount = (int)Math.Ceiling(BitBuffer.log2(v.info.data.GetLength(0)*v.info.data.GetLength(1)*v.info.data.GetLength(2))); //get the number of bits necessary to specify a 3D array position 
				while (bb.remaining() > remainingWhenTerminates) { //if it is data thats still left (indicating no end marker)
					int block = bb.getInt(log2ArrayCount); //get the position in the 3D array
					int x = block % v.info.data.GetLength (0); //X is based on the length of the first dimension
					// x varies fastest, then y, then z, so block = x + d1 * (y + d2 * z).
					int y = (block / v.info.data.GetLength (0)) % v.info.data.GetLength (1); //y is based on the length of the first and second dimension
					int z = block / (v.info.data.GetLength (0) * v.info.data.GetLength (1)); //z is based on the lengths of the first and second dimension
					v.info.exists[x, y, z] = false;
				}
			} else {
				//depending on how we organize the message, we might put the array sizes outside, or not even have an array handler unless it has already been created
				//but, in this method we already support resizing, so its the same code for a create or resize.
				//but, the move appropriate approach would to have the resize handled completely differently
				//note: the above is done for intarray
				v = new sparseByte3DArray ();

				// A set bit means the palette follows as r, g, b bytes and block values use
				// palette-sized indexes. Otherwise the default palette is used and block values
				// are full bytes.
				v.info.customPalette = bb.getBit();
				//read out a pallete if needed, and determine the number of bits needed to specify a palette entry based on the count if needed
				int bitsNeededForPalette = -1;
				if (v.info.customPalette) {
					v.info.palette = new Color[bb.readFibonacci()];
					for (int i = 0; i < v.info.palette.Length; i++) {
						int r = bb.getByte();
						int g = bb.getByte();
						int b = bb.getByte();
						v.info.palette [i] = new Color (r/255.0f, g/255.0f, b/255.0f);
						Debug.Log (v.info.palette [i]+" "+r+" "+g+" "+b); 
					}
					// For example, 5 palette colors need ceil(log2 5) = 3 bits per block value.
					bitsNeededForPalette = (int)Math.Ceiling (BitBuffer.log2 (v.info.palette.Length));
				} else {
					v.info.palette = sparseByte3DArray.VoxInfo.default_palette;
				}
				// read array meassurements
				int d1 = bb.readFibonacci();
				int d2 = bb.readFibonacci();
				int d3 = bb.readFibonacci();
				Debug.Log(d1+" "+d2+" "+d3);
				//determine which type of stretch is first
				Boolean cur = bb.getBit ();
				v.info.data = new byte[d1, d2, d3];
				v.info.exists = new bool[d1, d2, d3];
				//read out instructions
				List<blockStretch> instructions = new List<blockStretch> ();
				// Instruction lengths count filled cells only, separately from the empty and
				// filled run lengths read below.
				int numBlockStretchRecords = bb.readFibonacci ();
				for (int i = 0; i < numBlockStretchRecords; i++) {
					instructions.Add (new blockStretch () {
						block = (byte)(v.info.customPalette ? bb.getInt (bitsNeededForPalette) : bb.getByte ()),
						length = bb.readFibonacci ()
					});
				}
				// Reads alternating run lengths until every cell is covered. Empty runs skip
				// cells, and filled runs take values from the head of instructions, dropping each
				// entry once its length reaches zero.
				for (int I = 0; I < v.info.data.Length;) {
					//if the block stretch is supposed to be empty, store this
					if (cur) {
						I += bb.readFibonacci ();
					//if the block stretch is supposed to be nonempty, store this
					} else {
						int num = bb.readFibonacci();
						for (int j = 0; j < num; j++) {
							// Uses the same x-fastest order as the removal indexes.
							v.info.data[I%d1, (I/d1)%d2, I/(d1*d2)] = instructions[0].block;
							v.info.exists[I%d1, (I/d1)%d2, I/(d1*d2)] = true;
							instructions[0].length--;
							if (instructions [0].length == 0) {
								instructions.RemoveAt (0);
							}
							I++;
						}
					}
					cur = !cur;
				}
				Debug.Log(instructions.Count);
			}
			return v;
		}
		public object getDefault() { return new sparseByte3DArray();}
	}
}
