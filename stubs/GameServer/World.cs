// Part of the game server stand-in: one world with plain rules and nothing more. GameState radius 30, about 20
// Food, one Absorber, one BotTank circling the centre, one Leaderboard, and per connection a PlayerState and a
// Tank, dead at the centre until it spawns. Bullets fly for 2 s; the only physics is the distance check of a bullet
// against tanks and the Absorber.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class World
{
	public const float Radius = 30;
	const float BulletSpeed = 10, BulletLife = 2, BulletRadius = 0.25f, BotComesBack = 3, BotCircle = 12;

	/// <summary>Seconds between the bot's shots; a test that must not be shot at sets it longer.</summary>
	public float botFiresEvery = 2;

	public readonly object sync = new object();
	public readonly Dictionary<int, Entity> entities = new Dictionary<int, Entity>();
	readonly System.Random random = new System.Random();
	readonly List<Entity> disabledBullets = new List<Entity>();
	int nextId = 1;
	int connections;
	float time;
	float botFiredAt, botDiedAt;
	Entity bot, absorber, leaderboard;

	public World()
	{
		Add("GameState")["radius"] = Radius;
		for (int i = 0; i < 20; i++)
			AddFood();
		absorber = Add("Absorber");
		absorber.position = new Vector2(10, 0);
		absorber["radius"] = 1f;
		bot = Add("BotTank");
		bot["name"] = "Bot";
		bot["radius"] = 1f;
		bot["size"] = 1f;
		leaderboard = Add("Leaderboard");
		Tick(0);
	}

	public Entity Add(string type)
	{
		Entity e = new Entity(nextId++, EntityDef.Named(type));
		e.born = time;
		entities.Add(e.id, e);
		return e;
	}

	void AddFood()
	{
		Entity food = Add("Food");
		food.position = RandomPoint(Radius - 2);
		food["radius"] = 0.2f;
	}

	Vector2 RandomPoint(float within)
	{
		double angle = random.NextDouble() * 2 * Math.PI, distance = Math.Sqrt(random.NextDouble()) * within;
		return new Vector2((float)(Math.Cos(angle) * distance), (float)(Math.Sin(angle) * distance));
	}

	public Connection Connect()
	{
		Connection c = new Connection { number = ++connections };
		c.playerState = Add("PlayerState");
		c.playerState.viewer = c;
		c.tank = Add("Tank");
		c.tank["isDead"] = true;
		c.playerState["myID"] = c.tank.id;
		return c;
	}

	public void Disconnect(Connection c)
	{
		entities.Remove(c.playerState.id);
		entities.Remove(c.tank.id);
	}

	/// <summary>Applies one client message; returns it in words for the log.</summary>
	public string Receive(Connection c, byte[] message)
	{
		BinaryReader r = new BinaryReader(new MemoryStream(message));
		byte id = r.ReadByte();
		if (id == Networking.s_reset)
		{
			StringBuilder name = new StringBuilder();
			for (byte ch = r.ReadByte(); ch != 0; ch = r.ReadByte())
				name.Append((char)ch);
			Spawn(c, name.ToString());
			return "spawn \"" + name + "\"";
		}
		if (id == Networking.s_playerMove)
		{
			float x = r.ReadSingle(), y = r.ReadSingle(), angle = r.ReadSingle(), barrelAngle = r.ReadSingle();
			if (Alive(c.tank))
			{
				c.tank.position = new Vector2(x, y);
				c.tank["angle"] = angle;
				c.tank["barrelAngle"] = barrelAngle;
			}
			return string.Format(CultureInfo.InvariantCulture, "move {0:F2} {1:F2} {2:F2} {3:F2}", x, y, angle, barrelAngle);
		}
		if (id == Networking.s_playerEatFood)
		{
			int food = r.ReadInt32();
			Entity e;
			if (Alive(c.tank) && entities.TryGetValue(food, out e) && e.def.name == "Food")
			{
				entities.Remove(food);
				AddFood();
				c.tank["size"] = (float)c.tank["size"] + 1;
				c.tank["radius"] = (float)c.tank["radius"] + 0.05f;
				c.playerState["score"] = (float)c.playerState["score"] + 1;
			}
			return "eat " + food;
		}
		if (id == Networking.s_playerFire)
		{
			if (Alive(c.tank))
				Fire(c.tank);
			return "fire";
		}
		if (id == Networking.s_selectSkin)
		{
			c.skin = r.ReadByte();
			c.tank["skin"] = c.skin;
			return "skin " + c.skin;
		}
		return "unknown message " + id;
	}

	void Spawn(Connection c, string name)
	{
		c.tank["name"] = name;
		c.tank["skin"] = c.skin;
		c.tank["isDead"] = false;
		c.tank["radius"] = 1f;
		c.tank["size"] = 1f;
		c.tank.position = RandomPoint(10);
		c.playerState["score"] = 0f;
		c.playerState["playing"] = true;
	}

	static bool Alive(Entity tank) { return !(bool)tank["isDead"]; }

	void Fire(Entity tank)
	{
		float angle = (float)tank["barrelAngle"];
		Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		Entity bullet = Add("Bullet");
		bullet.position = tank.position + direction * (tank.radius * 1.5f);
		bullet["velocity"] = direction * BulletSpeed;
		bullet["skin"] = tank["skin"];
		bullet["radius"] = BulletRadius;
		bullet["ownerID"] = (short)tank.id;
		bullet["spawnFrame"] = true;
	}

	/// <summary>Moves the world on by dt seconds.</summary>
	public void Tick(float dt)
	{
		time += dt;
		foreach (Entity b in disabledBullets)
			entities.Remove(b.id);
		disabledBullets.Clear();
		List<Entity> all = entities.Values.ToList();
		List<Entity> tanks = all.Where(e => e.def.name == "Tank" || e.def.name == "BotTank").ToList();
		foreach (Entity b in all.Where(e => e.def.name == "Bullet"))
		{
			b["spawnFrame"] = false;
			if (time - b.born > BulletLife)
			{
				entities.Remove(b.id);
				continue;
			}
			b.position += (Vector2)b["velocity"] * dt;
			Entity hit = tanks.FirstOrDefault(t => t.id != (short)b["ownerID"] && Alive(t) && (t.position - b.position).magnitude < t.radius + BulletRadius);
			if (hit != null)
			{
				hit["isDead"] = true;
				Entity owner = hit.def.name == "Tank" ? entities.Values.FirstOrDefault(e => e.viewer != null && (int)e["myID"] == hit.id) : null;
				if (owner != null)
					owner["playing"] = false;
				if (hit == bot)
					botDiedAt = time;
			}
			else if ((absorber.position - b.position).magnitude < absorber.radius + BulletRadius)
				absorber["hits"] = (byte)Math.Min(255, (byte)absorber["hits"] + 1);
			else
				continue;
			b["isDisabled"] = true;
			disabledBullets.Add(b);
		}
		MoveBot(tanks);
		List<Entity> best = tanks.Where(Alive).OrderByDescending(t => (float)t["size"]).Take(10).ToList();
		for (int i = 0; i < 10; i++)
		{
			leaderboard["name" + i] = i < best.Count ? (string)best[i]["name"] : string.Empty;
			leaderboard["value" + i] = i < best.Count ? (int)(float)best[i]["size"] : 0;
		}
	}

	void MoveBot(List<Entity> tanks)
	{
		if (!Alive(bot))
		{
			if (time - botDiedAt < BotComesBack)
				return;
			bot["isDead"] = false;
		}
		float around = time * 0.3f;
		bot.position = new Vector2((float)Math.Cos(around) * BotCircle, (float)Math.Sin(around) * BotCircle);
		bot["angle"] = around + (float)Math.PI / 2;
		Entity target = tanks.Where(t => t != bot && Alive(t)).OrderBy(t => (t.position - bot.position).magnitude).FirstOrDefault();
		Vector2 aim = target != null ? target.position - bot.position : new Vector2(-bot.position.y, bot.position.x);
		bot["barrelAngle"] = (float)Math.Atan2(aim.y, aim.x);
		if (time - botFiredAt >= botFiresEvery)
		{
			botFiredAt = time;
			Fire(bot);
		}
	}
}
