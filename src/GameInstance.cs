/*
 * Decodes a server's entity schema, then its per-frame entity changes, and keeps each live
 * entity's Properties by id while raising spawn, update and despawn events. Both inputs arrive as
 * an Int32 byte count followed by that many bytes, which are wrapped in a BitBuffer. The
 * constructor must run first. It fills configMap and configMapInt, which frame decoding uses to
 * build new entities, and it sets the static instance that gameListener reads. Type ids follow the
 * order of definitions in the schema.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class GameInstance
{
	private static bool debugEntities = false;
	/// <summary>
	/// Set by the most recent constructor; other classes reach the schema through it.
	/// </summary>
	public static GameInstance instance;
	Dictionary<int, GameObject> debugPlaceholders = new Dictionary<int, GameObject> ();
	public Dictionary<string, PropertyClassification> configMap = new Dictionary<string, PropertyClassification> ();
	public Dictionary<int, PropertyClassification> configMapInt = new Dictionary<int, PropertyClassification> ();
	public Dictionary<int, Properties> entities = new Dictionary<int, Properties>(); //<entity id, properties>
	public Transform container;
	public static bool placeholderEntities = false;
	public GameObject frameworkPlaceholder = null;


	public delegate void _OnEntitySpawn(int id, short entityType, Properties p); 
	public event _OnEntitySpawn OnEntitySpawn;
	public delegate void _OnEntityDespawn(int id, Properties p);
	public event _OnEntityDespawn OnEntityDespawn;
	public delegate void _OnEntityUpdate(int id, Properties p);
	public event _OnEntityUpdate OnEntityUpdate;


	public GameInstance(Transform container, BinaryReader reader, GameObject frameworkPlaceholder) : this(container, binaryReaderToBitBuffer(reader), frameworkPlaceholder)
    {

    }
	private static BitBuffer binaryReaderToBitBuffer(BinaryReader reader)
    {
		// Only length bytes are taken, so the reader stops at whatever follows.
		int length = reader.ReadInt32();
		byte[] configBits = reader.ReadBytes(length);
		return new BitBuffer(new BinaryReader(new MemoryStream(configBits)));
	}

	public GameInstance(Transform container, BitBuffer bb, GameObject frameworkPlaceholder) {
		instance = this;
		this.frameworkPlaceholder = frameworkPlaceholder;
		this.container = container;
		// Walks from last to first, so indices still to visit stay valid if a destroyed child
		// leaves the container.
		for (int i = container.childCount - 1; i >= 0; i--) {
			destroyEntity (container.GetChild (i).gameObject);
		}
		configMap.Clear ();
		configMapInt.Clear ();
		int typeid = 0;
		string log = "ENTITY DEFINITIONS\n";
		// Stops once 8 or fewer bits remain and treats the last byte's tail as padding, not
		// another definition.
		while (bb.remaining () > 8) {
			string name = bb.readLimitedString ();
			// Ids count up from 0 in schema order, so the sender's numbering must follow that
			// order.
			int id = typeid++;
			log += "=========================\n";
			log += name + " index: " + id + "\n";
			log += "\tType\tBitsNeeded\tName\tDefault\n";
			log += "\n";
			int propCount = bb.readInt (32);
			// The same bound as BitBuffer.checkedSize, applied before the four arrays are sized.
			if (propCount < 0 || propCount > bb.limit () - bb.position ())
				throw new System.Exception ("Property count " + propCount + " exceeds the remaining data.");
			byte[] propertyTypes = new byte[propCount];
			byte[] propertyBitsNeeded = new byte[propCount];
			string[] propertyNames = new string[propCount];
			object[] defaultValues = new object[propCount];
			for (int i = 0; i < propCount; i++) {
				// The type is a compact int but the width after it is a raw byte; a stored default
				// follows only when the flag bit is 1, else the type's own default stays.
				propertyTypes [i] = bb.readByte (8);
				propertyBitsNeeded [i] = (byte) bb.getByte ();
				propertyNames [i] = bb.readLimitedString ();
				defaultValues [i] = Properties.getDefault (propertyTypes [i]);
				if (bb.getBit ()) {
					defaultValues [i] = Properties.getValue (propertyTypes [i], bb, propertyBitsNeeded [i]);
				}
				log += "\t" + propertyTypes [i] + "\t" + propertyBitsNeeded [i] + "\t\t" + propertyNames [i] + "\t" + defaultValues [i] + "\n";
			}
			log += "\n";
			PropertyClassification c = new PropertyClassification(
				(short) id,
				propertyTypes,
				propertyBitsNeeded,
				propertyNames,
				name,
				defaultValues
			);
			// Dictionary.Add throws on a repeated name or id, so duplicate type names fail here.
			configMap.Add (name, c);
			configMapInt.Add (id, c);
		}
		print (log);
	}
    /// <summary>
    /// Remove an entity.
    /// </summary>
    /// <param name="go"></param>
    public static void destroyEntity(GameObject go) {
		// Zeroing the smoothing times makes the next SetPosition on a reused object teleport
		// instead of easing from its old place.
		if (go == null || !go.activeSelf)
			return;

		entitySmoothingScript ss = go.GetComponent<entitySmoothingScript> ();
		if (ss != null) {
			ss.reset ();
		}
		GamePrefabBatcher.Destroy (go);
	}
	/// <summary>
	/// Called every time the server emits data.
	/// </summary>
	/// <param name="reader"></param>
	public void nextFrame(BinaryReader reader) {
		// Locks so that two threads cannot decode frames into the entities dictionary at once.
		lock(this) {
			nextFrame(binaryReaderToBitBuffer(reader));
		}
	}
	public static void debugPrint(string s) {
		if (!debugEntities)
			return;
		Debug.Log (s);
	}
	private void nextFrame(BitBuffer bb) {
		// A leading 0 bit means the frame carries no entity entries.
		if (bb.getBit ()) {
			int entityCount = bb.readInt (16);
			debugPrint ("Entity updates: " + entityCount);
			for (int i = 0; i < entityCount; i++) {
				bool spawned = false;
				short entityType = -1;
				int start = bb.position ();
				debugPrint (bb.position () + " Reading ID");
				int id = bb.readInt (32);
				debugPrint (bb.position () + " Entity " + (i + 1) + "/" + entityCount + " start. ID: " + id + " length: " + (bb.position () - start) + " bits remaining: " + bb.remaining ());
				// An unknown id is a spawn and carries a type; a known id carries one bit, 1 for
				// removal and 0 for a change.
				Properties p = getEntity (id);
				if (p == null) {
					debugPrint ("Reading type at " + bb.position ());
					entityType = bb.readShort (16);
					p = new Properties (getConfig(entityType));
					debugPrint (bb.position () + " Added entity id: " + id + " type: " + entityType + " name: " + p.pc.entityName);
					entities.Add (id, p);
					spawned = true;
				} else if (bb.get (1) == 1) {
					//Entity was removed
					debugPrint(bb.position() + " Removed entity " + id);
					// Removals carry no deltas: continue skips applyBitDeltas, so the next entry
					// starts right after the flag bit.
					entities.Remove (id);
					//Fire event
					if (OnEntityDespawn != null)
						OnEntityDespawn (id, p);
					if (placeholderEntities && p.contains ("position")) {
						GameObject.Destroy (debugPlaceholders [id]);
						debugPlaceholders.Remove (id);
					}
					continue;
				} else {
					debugPrint (bb.position () + " Changed entity id: " + id + " name: " + p.pc.entityName);
				}
				//Apply changes to the entity
				p.applyBitDeltas (bb);

				// Spawn fires after the deltas are applied, so handlers see initial values rather
				// than defaults.
				if (spawned) {
					//Fire spawn event
					if (OnEntitySpawn != null) 
						OnEntitySpawn (id, entityType, p);
					//Add placeholders if there's a position.
					if (placeholderEntities && p.contains ("position")) {
						Vector3 pos = p.getVector3From2Dor3D ("position", 0f);
						// Needs a scene object named Entities; placeholders are keyed by entity id
						// so that later updates and removal find them.
						GameObject placeholder = GameObject.Instantiate (frameworkPlaceholder, GameObject.Find ("Entities").transform);
						placeholder.name = getConfig (entityType).entityName;
						placeholder.transform.position = pos;
						placeholder.transform.localScale = Vector3.one * p.getFloat ("radius");
						debugPlaceholders.Add (id, placeholder);
					}
				} else {
					//Set position of placeholder
					if (placeholderEntities && p.contains ("position")) {
						Vector3 pos = p.getVector3From2Dor3D ("position", 0f);
						GameObject placeholder = debugPlaceholders [id];
						placeholder.transform.position = pos;
						placeholder.transform.localScale = new Vector3 (1, 1, 0) * p.getFloat ("radius");

					}
					//Fire update event
					if (OnEntityUpdate != null)
						OnEntityUpdate (id, p);
				}
			}
		}
	}
	public static void print(string s) {
		MonoBehaviour.print (s);
	}
	public Properties getEntity(int i) {
		Properties p;
		// Unknown ids yield null, which nextFrame treats as a spawn.
		entities.TryGetValue (i, out p);
  		return p;
	}
    #region Config helper methods
    public PropertyClassification getConfig(string s)
    {
        PropertyClassification c;
        configMap.TryGetValue(s, out c);
        if (c == null)
        {
            print("UNABLE TO FIND TYPE " + s);
        }
        return c;
    }

    public PropertyClassification getConfig(int i)
    {
        PropertyClassification c;
        configMapInt.TryGetValue(i, out c);
        if (c == null)
        {
            print("UNABLE TO FIND TYPE " + i);
        }
        return c;
    }
    #endregion
}
