/*
 * Turns entity spawn, update and despawn callbacks into scene objects and local game state. A
 * spawn takes an instance from GamePrefabBatcher for tanks, absorbers, bullets and food, stores it
 * in gameObjects under its id, and applies the same per-type handler that updates reuse; a despawn
 * removes and destroys it. PlayerState supplies myID, and the tank carrying that id gets the
 * camera and PlayerController once per connection, whether the tank or the id arrives first. A
 * coroutine sends the local position every 0.2 seconds, and a disconnect clears everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameNetworkLogic : gameListener
{

	public delegate void _OnLocalStateChange();
	/// <summary>
	/// Raised after each PlayerState change and after a disconnect.
	/// </summary>
	public static event _OnLocalStateChange OnLocalStateChange;

	/// <summary>
	/// Set once the local tank has the camera and controller; cleared only in OnDisconnected.
	/// </summary>
	private bool attached = false;
	public Transform camera;
	public PlayerController playerController;
	public static bool playing = false;
	List<int> Players = new List<int>();
	public Dictionary<int, object> objectMap = new Dictionary<int, object>();
	/// <summary>
	/// Local tank id; -1 until PlayerState supplies one, and again after a disconnect.
	/// </summary>
	private int myID = -1;
	public static GameNetworkLogic instance;

	public static bool shouldAcceptNewPlayerPosition = true;

	public void Start()
	{
		instance = this;
		StartCoroutine(positionSender());
	}

	public void attachToGO(GameObject go, Properties p)
	{

		// Gives the tank the camera and PlayerController and turns off smoothing on its root, so
		// the controller moves it.
		camera.transform.SetParent(go.transform);
		playerController.setPlayer(go);
		go.GetComponent<entitySmoothingScript>().enabled = false;
		attached = true;

	}

	public void onPlayerStateChange(Properties p)
	{

		// Score arrives as a float and is truncated, so 12.9 shows as 12.
		Consts.instance.Score.setValue((int)p.getFloat("score"));
		playing = p.getBoolean("playing");

		if (!playing)
		{
			shouldAcceptNewPlayerPosition = true;
		}

		int newID = p.getInt("myID");

		if (myID != newID)
		{

			myID = newID;
			GameObject newGO = getGO(myID);

			// A tank that has not spawned yet is attached by OnEntitySpawn when it comes.
			if (newGO != null)
				PlayerController.instance.setInitialPos(newGO.GetComponent<Tank>().pos);

			// attached is reset only by a disconnect, so only the first tank found on a
			// connection gets the camera and controller.
			if (newGO != null && !attached)
			{
				attachToGO(newGO, p);
			}
		}

		if (OnLocalStateChange != null)
			OnLocalStateChange();
	}

	public void onGameStateChange(Properties p)
	{

		float radius = p.getFloat("radius");

		MapRadius.setRaius(radius);

	}

	public void onTankStateChange(GameObject go, Properties p, int id)
	{

		Tank t = go.GetComponent<Tank>();
		t.radius = p.getFloat("radius");
		t.skin = p.getByte("skin");
		t.name = p.getString("name");

		// The death sound plays only when a tank goes from alive to dead, not on every message
		// that repeats isDead.
		bool isDead = p.getBoolean("isDead");
		if (t.isDead != isDead && isDead)
		{
			ConstsSounds.instance.playDeathSound(t.transform, 1);
		}

		t.isDead = isDead;

		// The local tank's angles come from PlayerController, so only remote tanks take server
		// angles, converted from radians to degrees.
		if (id == myID)
		{

			PlayerPrefsHandler.setCurrentSkin(t.skin);

			LeaderBoard.instance.SetUs(t.name, (int)p.getFloat("size"));
		}
		else
		{

			t.angle = (p.getFloat("angle") * Mathf.Rad2Deg);
			t.barrelAngle = (p.getFloat("barrelAngle") * Mathf.Rad2Deg);
		}
	}

	public void onAbsorberStateChange(GameObject go, Properties p, int id)
	{
		Absorber a = go.GetComponent<Absorber>();
		a.setHitCount(p.getByte("hits"));
		a.setRadius(p.getFloat("radius"));
	}

	public void onBulletStateChange(GameObject go, Properties p, int id)
	{
		Bullet b = go.GetComponent<Bullet>();

		b.velocity = p.getVector2("velocity");
		b.skin = p.getByte("skin");

		// A server radius of 0.05 gives a local scale of 1.
		float colSize = p.getFloat("radius") * 20;
		b.transform.localScale = new Vector3(colSize, colSize, 1);

		// Rotates the bullet to face its velocity; for example, velocity (0, 1) gives 90 degrees.
		float angle = Mathf.Atan2(b.velocity.y, b.velocity.x);
		b.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
	}

	public override void OnEntitySpawn(int id, short entityType, Properties p)
	{
		PropertyClassification ec = getConfig(entityType);
		string entityName = ec.entityName;

		if (entityName.Equals("PlayerState"))
		{
			onPlayerStateChange(p);
		}

		if (entityName.Equals("GameState"))
		{
			onGameStateChange(p);
		}


		if (entityName.Equals("Tank") || entityName.Equals("BotTank"))
		{
			GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.PlayerPrefab, Consts.instance.Entities.transform, p.getVector2AsVector3("position", 1f));
			Tank spawnedTank = go.GetComponent<Tank>();
			spawnedTank.pos = p.getVector2AsVector3("position", 1f);
			spawnedTank.Reset();

			// Dictionary.Add throws if the id is already present, so each id must be despawned
			// before it is reused.
			gameObjects.Add(id, go);
			onTankStateChange(go, p, id);

			// Covers a tank that arrives after the PlayerState naming it; the other order is
			// handled in onPlayerStateChange.
			if (id == myID && !attached)
			{
				PlayerController.instance.setInitialPos(spawnedTank.pos);
				attachToGO(go, p);
			}
			return;
		}

		if (entityName.Equals("Absorber"))
		{
			GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.AbsorberPrefab, Consts.instance.Entities.transform
			, p.getVector2AsVector3("position", 1f));

			gameObjects.Add(id, go);
			onAbsorberStateChange(go, p, id);

			return;
		}

		if (entityName.Equals("Bullet"))
		{
			GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.BulletPrefab, Consts.instance.Entities.transform, p.getVector2AsVector3("position", 1f));
			Bullet spawnedBullet = go.GetComponent<Bullet>();

			// Hit and shoot sounds fire only when a flag goes from false to true compared with the
			// value already on the instance.
			bool isDestroyed = p.getBoolean("isDisabled");
			if (spawnedBullet.isDestroyed != isDestroyed && isDestroyed)
			{
				ConstsSounds.instance.playHitSound(go.transform, 0.7f);
			}
			spawnedBullet.isDestroyed = isDestroyed;

			short ownerID = p.getShort("ownerID");
			bool spawnFrame = p.getBoolean("spawnFrame");
			if (spawnedBullet.spawnFrame != spawnFrame && spawnFrame)
			{
				ConstsSounds.instance.playShootSound(go.transform, 0.2f);
			}
			spawnedBullet.spawnFrame = spawnFrame;
			spawnedBullet.adjustedPos = go.transform.position;
			spawnedBullet.timeSinceSpawn = 0;

			// When the owner tank is known, initialPos is taken from its barrel end.
			if (gameObjects.TryGetValue(ownerID, out GameObject owner))
			{
				spawnedBullet.initialPos = owner.GetComponent<Tank>().getBarrelEnd().position;
			}

			gameObjects.Add(id, go);
			onBulletStateChange(go, p, id);
			return;
		}

		if (entityName.Equals("Food"))
		{
			GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.FoodPrefab, Consts.instance.Entities.transform, p.getVector2AsVector3("position", 1f));
			// Food is scaled from its radius; for example, a radius of 0.2 gives a scale of 1.5.
			float colSize = p.getFloat("radius") * 7.5f;
			go.transform.localScale = new Vector3(colSize, colSize);

			gameObjects.Add(id, go);

			return;
		}



	}

	GameObject AddNewObject(int id, GameObject prefab, Transform parent, Properties p)
	{

		GameObject go = GamePrefabBatcher.GetInstance(prefab, parent, p.getVector2AsVector3("position", 1f));
		gameObjects.Add(id, go);

		return go;

	}

	public override void OnEntityUpdate(int id, Properties p)
	{

		GameObject go = getGO(id);

		PropertyClassification ec = p.pc;
		string entityName = ec.entityName;

		if (entityName.Equals("PlayerState"))
		{
			onPlayerStateChange(p);
		}

		if (entityName.Equals("Tank") || entityName.Equals("BotTank"))
		{
			onTankStateChange(go, p, id);

		}

		// For the local tank the controller drives movement, so the remaining handlers and the
		// position smoothing below are skipped.
		if (id == myID)
			return;

		if (entityName.Equals("Absorber"))
		{
			onAbsorberStateChange(go, p, id);
		}

		if (entityName.Equals("Bullet"))
		{
			onBulletStateChange(go, p, id);
		}

		if (entityName.Equals("Leaderboard"))
		{
			List<string> names = new List<string>();

			List<float> scores = new List<float>();
			// The leaderboard always reads ten pairs, name0 to name9 and value0 to value9.
			for (int i = 0; i < 10; i++)
			{

				names.Add(p.getString("name" + i));	
				scores.Add(p.getInt("value" + i));

			}
			LeaderBoard.instance.SetLeaderBoard(names, scores);
		}

		// A zero position is treated as absent and ignored; any other position goes to the
		// smoothing script.
		if (go != null && go.GetComponent<entitySmoothingScript>() != null && p != null &&p.getVector2("position").SqrMagnitude() > 0)
		{
			go.GetComponent<entitySmoothingScript>().SetPosition(p.getVector2AsVector3("position", 2f));
		}


	}

	public override void OnEntityDespawn(int id, Properties p)
	{
		if (id < 0)
		{
			return;
		}

		GameObject go = getGO(id);

		gameObjects.Remove(id);

		destroyEntity(go);
	}

	/// <summary>
	/// Forgets the old world, so the next connection builds a fresh one and the menu comes back.
	/// </summary>
	public override void OnDisconnected()
	{
		// Only when attached: the camera is detached and recentred at the origin, keeping its
		// depth, and smoothing is turned back on for the tank's children.
		if (attached)
		{
			camera.SetParent(null);
			camera.position = new Vector3(0, 0, camera.position.z);
			foreach (entitySmoothingScript s in playerController.tank.GetComponentsInChildren<entitySmoothingScript>())
				s.enabled = true;
		}

		// Every remaining object is destroyed and the id and flags are reset, so the next
		// PlayerState attaches a fresh tank.
		foreach (GameObject go in gameObjects.Values)
			destroyEntity(go);
		gameObjects.Clear();
		myID = -1;
		attached = false;
		playing = false;

		if (OnLocalStateChange != null)
			OnLocalStateChange();
	}

	IEnumerator positionSender()
	{
		while (true)
		{
			// Sends every 0.2 seconds, but only while a GameInstance exists and the local tank can
			// be found.
			yield return new WaitForSeconds(0.2f);
			if(GameInstance.instance == null)
				continue;

			GameObject myObj = getGO (myID);

			if (myObj != null)
			{
				playerController.sendPosition();
			}

		}
	}
}
