/*
 * Checks the client's wire format directly, without a scene: the property definitions and their
 * defaults, whole frames that spawn, change and despawn entities, and the bit-level readers for
 * ints and arrays. The frame tests pass real server frames from a World through
 * GameInstance.nextFrame. The bit tests write messages by hand with BitWriter and read them back
 * with BitBuffer or Properties.applyBitDeltas. In the delta tests a field that follows the array
 * is read back too, which shows that the array used exactly its own bits.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The client's decoding, as Networking joins it (GameInstance from the first message, nextFrame for each later
// one, listeners on its events), against the server stand-in's own bytes.
public class ProtocolTests
{
	/// <summary>
	/// A server world of its own for each test, because xUnit builds a new instance of the class
	/// for every test.
	/// </summary>
	World world = new World();
	Connection connection;
	GameInstance game;
	/// <summary>
	/// Each spawn, update and despawn is logged as "kind type id", so tests can look for one exact
	/// event.
	/// </summary>
	List<string> events = new List<string>();

	public ProtocolTests()
	{
		// The connection whose view of the world each frame is built for.
		connection = world.Connect();
		game = new GameInstance(new GameObject("Entities").transform, Reader(EntityDef.Definitions()), null);
		game.OnEntitySpawn += (id, type, p) => events.Add("spawn " + p.pc.entityName + " " + id);
		game.OnEntityUpdate += (id, p) => events.Add("update " + p.pc.entityName + " " + id);
		game.OnEntityDespawn += (id, p) => events.Add("despawn " + p.pc.entityName + " " + id);
	}

	static BinaryReader Reader(byte[] message) { return new BinaryReader(new MemoryStream(message)); }

	/// <summary>
	/// ToMessage puts 4 bytes ahead of the bits, and BitBuffer must start past them; the test at
	/// 691 shows this, where 3 bytes of bits make a 7-byte message.
	/// </summary>
	static BitBuffer Bits(BitWriter w)
	{
		byte[] message = w.ToMessage();
		return new BitBuffer(new BinaryReader(new MemoryStream(message, 4, message.Length - 4)));
	}

	/// <summary>
	/// Encodes every current world entity for this connection and decodes the bytes, as one
	/// received message would be.
	/// </summary>
	void NextFrame() { game.nextFrame(Reader(connection.Frame(world.entities.Values))); }

	/// <summary>
	/// Single throws when there is no entity of the type or more than one, so this also checks that
	/// there is exactly one.
	/// </summary>
	Properties Only(string type) { return game.entities.Values.Single(p => p.pc.entityName == type); }

	[Fact]
	public void DefinitionsGiveEveryEntityItsPropertiesAndDefaults()
	{
		Dictionary<string, string> expected = new Dictionary<string, string> {
			{ "PlayerState", "score playing myID" }, { "GameState", "radius" },
			{ "Tank", "position radius skin name isDead size angle barrelAngle" },
			{ "BotTank", "position radius skin name isDead size angle barrelAngle" },
			{ "Bullet", "position velocity skin radius isDisabled ownerID spawnFrame" },
			{ "Absorber", "position hits radius" }, { "Food", "position radius" },
			{ "Leaderboard", string.Join(" ", Enumerable.Range(0, 10).Select(i => "name" + i).Concat(Enumerable.Range(0, 10).Select(i => "value" + i))) } };
		// Assert.Equal compares the key sequences in order, so configMap must list the types in
		// this exact order, not merely hold the same set.
		Assert.Equal(expected.Keys, game.configMap.Keys);
		foreach (KeyValuePair<string, string> e in expected)
			Assert.Equal(e.Value, string.Join(" ", game.configMap[e.Key].propertyNames));

		// A Properties built straight from a definition holds only that definition's defaults,
		// because nothing has been decoded into it.
		Properties state = new Properties(game.getConfig("PlayerState"));
		Assert.Equal(-1, state.getInt("myID"));
		Assert.False(state.getBoolean("playing"));
		Properties bullet = new Properties(game.getConfig("Bullet"));
		Assert.Equal(0, bullet.getShort("ownerID"));
		Assert.Equal(0, bullet.getByte("skin"));
		Assert.Equal(new Vector2(0, 0), bullet.getVector2("velocity"));
	}

	[Fact]
	public void FramesSpawnChangeAndDespawnEntities()
	{
		NextFrame();
		Assert.Equal(30f, Only("GameState").getFloat("radius"));
		Assert.Equal(20, game.entities.Values.Count(p => p.pc.entityName == "Food"));
		Assert.Equal("Bot", Only("BotTank").getString("name"));

		// The tank is added after the first frame, so the next frame has to carry it as a spawn.
		Entity tank = world.Add("Tank");
		tank["name"] = "Ann";
		tank["radius"] = 1.5f;
		tank.position = new Vector2(3, -4);
		NextFrame();
		Properties p = game.getEntity(tank.id);
		Assert.Equal(new Vector2(3, -4), p.getVector2("position"));
		Assert.Equal(1.5f, p.getFloat("radius"));

		tank["radius"] = 0.25f;
		tank["name"] = "Bob";
		tank.position = new Vector2(3, 7.5f);
		tank["isDead"] = true;
		// Clearing here means the assertion below sees only the events of this one frame, in which
		// four properties change together.
		events.Clear();
		NextFrame();
		Assert.Contains("update Tank " + tank.id, events);
		Assert.Equal(0.25f, p.getFloat("radius"));
		Assert.Equal("Bob", p.getString("name"));
		Assert.Equal(new Vector2(3, 7.5f), p.getVector2("position"));
		Assert.True(p.getBoolean("isDead"));

		// Removing the entity from the world is enough: the next frame has to tell the client that
		// it is gone.
		world.entities.Remove(tank.id);
		NextFrame();
		Assert.Contains("despawn Tank " + tank.id, events);
		Assert.Null(game.getEntity(tank.id));
	}

	[Theory]
	[InlineData(3)]
	[InlineData(7)]
	[InlineData(15)]
	[InlineData(31)]
	[InlineData(32)]
	public void CompactIntsRoundTripAtEveryWidth(int width)
	{
		// The values include both ends of the signed range. For width 3 that is 3 and −4. For
		// width 32, 1 << 31 is int.MinValue, so subtracting 1 wraps to int.MaxValue and negating
		// it gives int.MinValue again, which still covers both ends.
		int[] values = { 0, 1, -1, -2, (1 << (width - 1)) - 1, -(1 << (width - 1)) };
		BitWriter w = new BitWriter();
		foreach (int v in values)
			w.WriteInt(v, width);
		BitBuffer bb = Bits(w);
		foreach (int v in values)
			Assert.Equal(v, bb.readInt(width));
	}

	[Fact]
	public void TwoDimensionalArraysFillXFirstWhenNotSquare()
	{
		BitWriter w = new BitWriter();
		// Two grids go into one message: 3 wide, 2 high, cells 10 to 15, first with 8-bit cells
		// and then with 16-bit ones.
		foreach (int bits in new[] { 8, 16 })
		{
			w.WriteInt(3, 32);
			w.WriteInt(2, 32);
			for (int i = 0; i < 6; i++)
				w.WriteBits(10 + i, bits);
		}
		BitBuffer bb = Bits(w);
		// Both reads share bb, so the byte grid has to be read first, as it was written first.
		byte2DArray bytes = (byte2DArray)Properties.getValue(Properties.BYTE2DARRAY, bb, 0);
		short2DArray shorts = (short2DArray)Properties.getValue(Properties.SHORT2DARRAY, bb, 0);
		// Cell i lands at [i % width, i / width]: [1,1] is cell 1 + 1·3 = 4, which holds 14.
		// Below, [2,1] is cell 5, which holds 15.
		Assert.Equal(10 + 1 + 3, bytes.data[1, 1]);
		Assert.Equal(10 + 2 + 3, shorts.data[2, 1]);
	}

	/// <summary>
	/// Makes a made-up entity class with properties p0, p1 and so on, in the given types, all with
	/// null defaults.
	/// </summary>
	static Properties Decoded(byte[] types, byte[] bitsNeeded)
	{
		string[] names = types.Select((t, i) => "p" + i).ToArray();
		return new Properties(new PropertyClassification(0, types, bitsNeeded, names, "Map", new object[types.Length]));
	}

	/// <summary>
	/// A whole-grid value: the changed bit, the width and height, then every cell, all zero.
	/// </summary>
	static void FreshGrid(BitWriter w, int width, int height, int bits = 8)
	{
		w.WriteBit(true);
		w.WriteInt(width, 32);
		w.WriteInt(height, 32);
		for (int i = 0; i < width * height; i++)
			w.WriteBits(0, bits);
	}

	[Fact]
	public void A2DArrayDeltaReachesEveryCellAndLeavesTheNextFieldInStep()
	{
		// A bitsNeeded of 0 for the two grids, because their sizes come in the data; the int takes
		// 32 bits.
		Properties p = Decoded(new[] { Properties.BYTE2DARRAY, Properties.SHORT2DARRAY, Properties.INT }, new byte[] { 0, 0, 32 });
		BitWriter w = new BitWriter();
		FreshGrid(w, 3, 2);
		FreshGrid(w, 3, 2, 16);
		// The int is marked unchanged, so this first delta only sets up two 3×2 grids.
		w.WriteBit(false);
		p.applyBitDeltas(Bits(w));

		// Six cells take 3 bits to name.
		w = new BitWriter();
		foreach (int bits in new[] { 8, 16 })
		{
			w.WriteBit(true);
			// The delta's length in bits: two records, each a 3-bit cell index followed by one
			// value, so 22 bits for the byte grid and 38 for the short grid.
			w.WriteInt(2 * (3 + bits), 32);
			// Cell 5 is [2,1] and cell 1 is [1,0], by the same x-first order as above.
			w.WriteBits(5, 3);
			w.WriteBits(99, bits);
			w.WriteBits(1, 3);
			w.WriteBits(7, bits);
		}
		w.WriteBit(true);
		// If either grid delta had read more or fewer bits than its length, this int would come
		// out as something other than 42.
		w.WriteInt(42, 32);
		p.applyBitDeltas(Bits(w));
		Assert.Equal(99, p.getByte2DArray("p0").data[2, 1]);
		Assert.Equal(7, p.getByte2DArray("p0").data[1, 0]);
		Assert.Equal(99, p.getShort2DArray("p1").data[2, 1]);
		Assert.Equal(7, p.getShort2DArray("p1").data[1, 0]);
		Assert.Equal(42, p.getInt("p2"));
	}

	static void WriteBits(BitWriter w, string bits)
	{
		foreach (char c in bits)
			w.WriteBit(c == '1');
	}

	[Fact]
	public void A3DArrayDeltaRemovesTheVoxelItNames()
	{
		Properties p = Decoded(new[] { Properties.SPARSEBYTE3DARRAY, Properties.INT }, new byte[] { 0, 32 });
		// Changed, no palette, sizes 3, 2, 1 (Fibonacci codes), a filled stretch first, one record: block 1 six times,
		// then the stretch of six; the int unchanged.
		BitWriter w = new BitWriter();
		WriteBits(w, "1" + "0" + "0011" + "011" + "11" + "0" + "11" + "00000001" + "10011" + "10011" + "0");
		p.applyBitDeltas(Bits(w));

		// Six voxels take 3 bits to name.
		w = new BitWriter();
		// A delta of 3 bits, which is one voxel index. With sizes 3, 2 and 1, index 5 is x = 5 % 3
		// = 2, y = 5 / 3 = 1 and z = 0.
		w.WriteBit(true);
		w.WriteInt(3, 32);
		WriteBits(w, "101");
		w.WriteBit(true);
		w.WriteInt(42, 32);
		p.applyBitDeltas(Bits(w));
		bool[,,] exists = p.getSparseByte3DArray("p0").info.exists;
		Assert.False(exists[2, 1, 0]);
		// Only the named voxel goes: its neighbour [2,0,0] is still there.
		Assert.True(exists[2, 0, 0]);
		Assert.Equal(42, p.getInt("p1"));
	}

	[Fact]
	public void A2DArrayDeltaEndingOnTheMessagesLastBitReturns()
	{
		// A boolean comes before the grid, so the grid's bits do not start on a byte boundary.
		Properties p = Decoded(new[] { Properties.BOOLEAN, Properties.BYTE2DARRAY }, new byte[] { 0, 0 });
		BitWriter w = new BitWriter();
		w.WriteBit(false);
		FreshGrid(w, 4, 4);
		p.applyBitDeltas(Bits(w));

		// The unchanged flag, the grid's changed bit, the delta's length and one cell fill three whole bytes.
		w = new BitWriter();
		w.WriteBit(false);
		w.WriteBit(true);
		// One record: a 4-bit index, enough for the 16 cells of a 4×4 grid, and an 8-bit value.
		w.WriteInt(4 + 8, 32);
		// Index 15 is the last cell, [3,3].
		w.WriteBits(15, 4);
		w.WriteBits(200, 8);
		// Three bytes of bits, so the 8-bit value ends on the very last bit of the message.
		Assert.Equal(3 + 4, w.ToMessage().Length);
		BitBuffer bb = Bits(w);
		// Runs on a task with a 5-second limit, so a decoder that keeps waiting for bits past the
		// end fails the test rather than stalling the run.
		Assert.True(Task.Run(() => p.applyBitDeltas(bb)).Wait(5000), "the delta never returned");
		Assert.Equal(200, p.getByte2DArray("p1").data[3, 3]);
	}

	[Fact]
	public void TheConnectionsTankIsNamedInMyIDFromTheStartAndTheSpawnRevivesIt()
	{
		List<int> order = new List<int>();
		game.OnEntitySpawn += (id, type, p) => order.Add(id);
		NextFrame();
		Properties state = Only("PlayerState");
		int myID = state.getInt("myID");
		Properties tank = game.getEntity(myID);
		Assert.Equal("Tank", tank.pc.entityName);
		Assert.True(tank.getBoolean("isDead"));
		Assert.Equal(new Vector2(0, 0), tank.getVector2("position"));
		Assert.False(state.getBoolean("playing"));
		int stateID = game.entities.Single(e => e.Value == state).Key;
		// InRange up to the state's index minus one means the tank spawned strictly before its
		// PlayerState. An index of −1, meaning it never spawned, also fails.
		Assert.InRange(order.IndexOf(myID), 0, order.IndexOf(stateID) - 1);

		// The world receives a reset from this connection that carries the name, in the byte
		// layout built by NetworkingUtility.
		world.Receive(connection, NetworkingUtility.bytesFromParams(Networking.s_reset, "Ann"));
		NextFrame();
		Assert.Equal(myID, state.getInt("myID"));
		Assert.True(state.getBoolean("playing"));
		// The same Properties object is updated in place, not replaced by a new spawn, even though
		// the tank comes back to life.
		Assert.Same(tank, game.getEntity(myID));
		Assert.False(tank.getBoolean("isDead"));
		Assert.Equal("Ann", tank.getString("name"));
	}
}
