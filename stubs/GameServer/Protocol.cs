// Part of the game server stand-in: the entity definitions it sends and the deltas that bring a client's copy of
// an entity up to date, each value written as the client's Properties handlers read it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityDef
{
	public short index;
	public string name;
	public string[] props;
	public byte[] types;
	public byte[] bits;
	public object[] defaults;

	public static readonly List<EntityDef> All = new List<EntityDef>();

	static EntityDef()
	{
		string[] tank = { "position:7", "radius:3", "skin:0", "name:9", "isDead:16", "size:3", "angle:3", "barrelAngle:3" };
		Add("PlayerState", new[] { "score:3", "playing:16", "myID:2" }, ("myID", -1));
		Add("GameState", new[] { "radius:3" });
		Add("Tank", tank);
		Add("BotTank", tank);
		Add("Bullet", new[] { "position:7", "velocity:7", "skin:0", "radius:3", "isDisabled:16", "ownerID:1", "spawnFrame:16" });
		Add("Absorber", new[] { "position:7", "hits:0", "radius:3" });
		Add("Food", new[] { "position:7", "radius:3" });
		Add("Leaderboard", Enumerable.Range(0, 10).Select(i => "name" + i + ":9").Concat(Enumerable.Range(0, 10).Select(i => "value" + i + ":2")).ToArray());
	}

	static void Add(string name, string[] props, params (string prop, object value)[] defaults)
	{
		EntityDef d = new EntityDef { index = (short)All.Count, name = name };
		d.props = props.Select(p => p.Split(':')[0]).ToArray();
		d.types = props.Select(p => byte.Parse(p.Split(':')[1])).ToArray();
		d.bits = d.types.Select(t => (byte)(t == Properties.BYTE ? 8 : t == Properties.SHORT ? 16 : t == Properties.STRING || t == Properties.BOOLEAN ? 0 : 32)).ToArray();
		d.defaults = d.types.Select(t => Properties.getDefault(t)).ToArray();
		foreach ((string prop, object value) in defaults)
			d.defaults[Array.IndexOf(d.props, prop)] = value;
		All.Add(d);
	}

	public static EntityDef Named(string name) { return All.First(d => d.name == name); }

	/// <summary>The first message of a connection: every definition, padded to whole bytes.</summary>
	public static byte[] Definitions()
	{
		BitWriter w = new BitWriter();
		foreach (EntityDef d in All)
		{
			w.WriteLimitedString(d.name);
			w.WriteInt(d.props.Length, 32);
			for (int i = 0; i < d.props.Length; i++)
			{
				w.WriteInt(d.types[i], 8);
				w.WriteBits(d.bits[i], 8);
				w.WriteLimitedString(d.props[i]);
				object nothing = Properties.getDefault(d.types[i]);
				bool hasDefault = !Equals(d.defaults[i], nothing);
				w.WriteBit(hasDefault);
				if (hasDefault)
					WriteDelta(w, d.types[i], d.bits[i], nothing, d.defaults[i]);
			}
		}
		return w.ToMessage();
	}

	/// <summary>Writes the delta from what the client holds to the new value; returns what the client then holds.</summary>
	public static object WriteDelta(BitWriter w, byte type, byte bits, object held, object now)
	{
		switch (type)
		{
			case Properties.BYTE:
				int b = (byte)now - (byte)held;
				w.WriteInt(b, bits);
				return (byte)((byte)held + (byte)b);
			case Properties.SHORT:
				int s = (short)now - (short)held;
				w.WriteInt(s, bits);
				return (short)((short)held + (short)s);
			case Properties.INT:
				int i = unchecked((int)now - (int)held);
				w.WriteInt(i, bits);
				return unchecked((int)held + i);
			case Properties.FLOAT:
				return (float)held + WriteFloat(w, (float)now - (float)held, bits);
			case Properties.VECTOR2:
				Vector2 from = (Vector2)held, to = (Vector2)now;
				w.WriteBit(from.x != to.x);
				float x = from.x != to.x ? from.x + WriteFloat(w, to.x - from.x, bits) : from.x;
				w.WriteBit(from.y != to.y);
				float y = from.y != to.y ? from.y + WriteFloat(w, to.y - from.y, bits) : from.y;
				return new Vector2(x, y);
			case Properties.STRING:
				w.WriteString((string)now);
				return now;
			case Properties.BOOLEAN:
				return now;
		}
		throw new ArgumentException("No writer for type " + type);
	}

	static float WriteFloat(BitWriter w, float delta, byte bits)
	{
		int i = BitBuffer.floatToInt(delta);
		w.WriteInt(i, bits);
		return BitBuffer.intToFloat(i);
	}
}

public class Entity
{
	public int id;
	public EntityDef def;
	public object[] values;
	/// <summary>The connection that alone sees this entity (its PlayerState), or null for the world's.</summary>
	public Connection viewer;
	public float born;

	public Entity(int id, EntityDef def)
	{
		this.id = id;
		this.def = def;
		values = (object[])def.defaults.Clone();
	}

	public object this[string prop]
	{
		get { return values[Array.IndexOf(def.props, prop)]; }
		set { values[Array.IndexOf(def.props, prop)] = value; }
	}

	public Vector2 position { get { return (Vector2)this["position"]; } set { this["position"] = value; } }
	public float radius { get { return (float)this["radius"]; } }
}

/// <summary>One client: what it has been sent of each entity, its own PlayerState, tank and skin.</summary>
public class Connection
{
	public int number;
	public bool sentDefinitions;
	public Dictionary<int, object[]> held = new Dictionary<int, object[]>();
	public Entity playerState;
	public Entity tank;
	public byte skin;

	/// <summary>
	/// What changed since the last frame for this connection: world entities first, its PlayerState last, so a
	/// tank is spawned before the myID that names it.
	/// </summary>
	public byte[] Frame(IEnumerable<Entity> world)
	{
		List<Entity> visible = world.Where(e => e.viewer == null).OrderBy(e => e.id).ToList();
		visible.Add(playerState);
		HashSet<int> ids = new HashSet<int>(visible.Select(e => e.id));
		List<int> removed = held.Keys.Where(id => !ids.Contains(id)).OrderBy(id => id).ToList();
		List<Entity> changed = visible.Where(e => !held.ContainsKey(e.id) || !held[e.id].SequenceEqual(e.values)).ToList();

		BitWriter w = new BitWriter();
		int count = removed.Count + changed.Count;
		w.WriteBit(count > 0);
		if (count > 0)
			w.WriteInt(count, 16);
		foreach (int id in removed)
		{
			w.WriteInt(id, 32);
			w.WriteBit(true);
			held.Remove(id);
		}
		foreach (Entity e in changed)
		{
			w.WriteInt(e.id, 32);
			object[] old;
			if (!held.TryGetValue(e.id, out old))
			{
				w.WriteInt(e.def.index, 16);
				old = held[e.id] = (object[])e.def.defaults.Clone();
			}
			else
				w.WriteBit(false);
			for (int i = 0; i < old.Length; i++)
			{
				bool differs = !Equals(old[i], e.values[i]);
				w.WriteBit(differs);
				if (differs)
					old[i] = EntityDef.WriteDelta(w, e.def.types[i], e.def.bits[i], old[i], e.values[i]);
			}
		}
		return w.ToMessage();
	}
}
