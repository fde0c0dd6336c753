/*
 * Each test builds a fresh Game, with its own server on a free port, its own PlayerPrefs file and
 * cleared statics, and drives it through frames, clicks, touches and console commands. It then
 * checks the scene objects, the captured console output and the server's entities. Engine.Frame
 * and Game.Until move the client forward, while the server runs on its own threads, so server-side
 * changes are made under world.sync. Some tests dispose one Game and start a second to check a
 * different starting state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// One test a job, through the scene that the example builds, against the server stand-in.
public class SceneTests
{
	[Fact]
	public void PlayTurnsOnOnceConnected()
	{
		using (Game game = new Game())
		{
			Engine.Frame();
			// Before the first world frame arrives, Play reads "Connecting...". Clicking it then
			// only logs that it is not interactable and opens no tutorial.
			Assert.Equal("Connecting...", Game.TextOf("Play"));
			game.scene.Click("Play");
			Assert.Contains("Play is not interactable", game.Output);
			Assert.False(Game.Shown("Tutorial"));
			game.Connect();
			Assert.Equal("Play", Game.TextOf("Play"));
		}
		using (Game game = new Game())
		{
			// A page loaded over https may only open secure sockets.
			Application.absoluteURL = "https://game.example/";
			Engine.Frame();
			// Cleared again after one frame so the setting does not leak into later tests; the
			// connection attempt has already been logged in that frame.
			Application.absoluteURL = string.Empty;
			Assert.Contains("Attempting connection to game server on wss://localhost:", game.Output);
		}
	}

	[Fact]
	public void PlayStoresTheNameShowsTheTutorialOnceAndDeathBringsTheMenuBack()
	{
		using (Game game = new Game())
		{
			game.Connect();
			game.scene.Run("name Ann");
			game.scene.Click("Play");
			Assert.True(Game.Shown("Tutorial"));
			// While the tutorial is up, 0.3 s of frames pass without a single ": spawn" line on
			// the server, so joining waits for the tutorial to close.
			game.Wait(0.3f);
			Assert.Equal(0, game.Count(": spawn"));
			game.scene.Click("Tutorial");
			game.Until(() => GameNetworkLogic.playing && PlayerController.instance.tank != null);
			// Exactly one spawn, and it carries the typed name.
			Assert.Equal(1, game.Count(": spawn \"Ann\""));
			Assert.Equal("Ann", PlayerPrefsHandler.getName());
			Assert.False(Game.Shown("PregameWindow"));
			Assert.True(Game.Shown("InGameWindow"));
			Tank ours = PlayerController.instance.tank.GetComponent<Tank>();
			Assert.Equal("Ann", ours.name);
			// The camera is parented to our tank and sits at its position, so it follows the tank.
			Assert.Same(ours.transform, GameNetworkLogic.instance.camera.parent);
			Assert.Equal((Vector2)ours.transform.position, (Vector2)GameNetworkLogic.instance.camera.position);

			// Untouched, the tank's position still goes out every 0.2 s.
			int moves = game.Count(": move");
			game.Wait(1);
			// Over 1 s, one send every 0.2 s gives about 5; the range 3 to 6 allows for frame
			// timing.
			Assert.InRange(game.Count(": move") - moves, 3, 6);

			game.Kill();
			Assert.False(Game.Shown("InGameWindow"));
			game.scene.Click("Play");
			// The tutorial has been seen once, so the second Play goes straight to joining.
			Assert.False(Game.Shown("Tutorial"));
			game.Until(() => GameNetworkLogic.playing);

			// myID names a tank that only comes a few frames later.
			Entity next;
			lock (game.server.world.sync)
			{
				next = game.server.world.Add("Tank");
				// While viewer holds another connection, the new tank stays out of our frames for
				// 0.3 s. After it is cleared, the client must still pick up the tank named by the
				// myID it already holds.
				next.viewer = new Connection();
				game.Ours().state["myID"] = next.id;
			}
			game.Wait(0.3f);
			lock (game.server.world.sync)
				next.viewer = null;
			game.Until(() => GameNetworkLogic.instance.gameObjects.ContainsKey(next.id));
		}
	}

	[Fact]
	public void AReturningPlayerPlaysAtOnce()
	{
		// Each prefs line is a key, a tab and a value: this player has seen the tutorial and has
		// the name Ann stored.
		using (Game game = new Game("HAS_SEEN_TUTORIAL\t1\nNAME\tAnn\n"))
		{
			game.Connect();
			game.scene.Click("Play");
			game.Until(() => GameNetworkLogic.playing && PlayerController.instance.tank != null);
			Assert.True(Game.Shown("InGameWindow"));
			// The stored name reaches the leaderboard with value 1, in whichever of the ten rows
			// it ranks.
			game.Until(() => Enumerable.Range(0, 10).Any(i => Game.TextOf("Item" + i) == "Ann : 1"));
		}
	}

	[Fact]
	public void TheGameComesBackFromAServerRestartAndPlaysOn()
	{
		using (Game game = new Game())
		{
			game.Play();
			game.server.Stop();
			// With the server gone, the client returns to the menu, and Play goes back to
			// "Connecting...".
			game.Until(() => Game.Shown("PregameWindow") && Game.TextOf("Play") == "Connecting...");
			// The new server uses the same port the client keeps retrying, with the bot's fire
			// held off again, as the Game constructor does.
			game.server = new Server(Networking.instance.port);
			game.server.world.botFiresEvery = float.MaxValue;
			game.server.Start();
			game.Connect();
			int food = game.server.world.entities.Values.Count(e => e.def.name == "Food");
			// The client's active Food objects must match the new server's Food exactly, so no
			// Food from the first world stays active.
			Assert.Equal(food, Consts.instance.Entities.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf && t.gameObject.CompareTag("Food")));

			Tank ours = game.Play();
			// After playing again, the tank hangs under the player controller once more and
			// carries the camera.
			Assert.Same(PlayerController.instance.transform, ours.transform.parent);
			Assert.Same(ours.transform, GameNetworkLogic.instance.camera.parent);
			float start = PlayerController.instance.transform.position.x;
			// A 100-pixel drag to the right with the first finger has to move the tank on the
			// server, not only on the client.
			game.scene.Touch(0, 300, 300);
			game.scene.Touch(0, 400, 300);
			game.Until(() => game.Ours().tank.position.x > start + 1);
		}
	}

	[Fact]
	public void AFingerDraggedRightDrivesTheTankWithinTheArena()
	{
		using (Game game = new Game())
		{
			game.Play();
			Transform controller = PlayerController.instance.transform;
			float start = controller.position.x;
			game.scene.Touch(0, 300, 300);
			game.scene.Touch(0, 400, 300);
			// Only one Tank exists on the server here, so the first Tank found is ours.
			game.Until(() => (float)game.server.world.entities.Values.First(e => e.def.name == "Tank").position.x > start + 1);
			// Keeps driving right until the controller reaches the arena's edge; this can take
			// longer than the default 10 s, hence 15.
			game.Until(() => controller.position.magnitude > MapRadius.mapRadius - 0.01f, 15);
			game.Wait(0.5f);
			// After pushing against the edge for 0.5 s, both the client and the server stay
			// between 29 and just over the radius of 30.
			Assert.InRange(controller.position.magnitude, 29, 30.001f);
			Assert.InRange(game.Ours().tank.position.magnitude, 29, 30.001f);
		}
	}

	[Fact]
	public void ASecondFingerTurnsTheBarrel()
	{
		using (Game game = new Game())
		{
			Tank ours = game.Play();
			game.scene.Touch(0, 300, 300);
			// The second finger moves 100 pixels up. The barrel turns to 90 degrees on the client
			// and to π/2 on the server, while the body, driven by the still first finger, stays at
			// 0.
			game.scene.Touch(1, 900, 300);
			game.scene.Touch(1, 900, 400);
			game.Until(() => Math.Abs(ours.barrel.eulerAngles.z - 90) < 0.01f);
			game.Until(() => Math.Abs((float)game.Ours().tank["barrelAngle"] - Mathf.PI / 2) < 0.001f);
			Assert.Equal(0, ours.renderer.eulerAngles.z);

			// The driving finger lifts and comes down again: each stick reads its own finger.
			game.scene.Release(0);
			game.Wait(0.1f);
			game.scene.Touch(0, 300, 300);
			game.scene.Touch(0, 300, 200);
			// Finger 0 comes back and drags down, so Vertical goes to about −1, while GunVertical
			// keeps the 1 set by finger 1.
			game.Until(() => JoystickController.CurrentControls["Vertical"] < -0.99f);
			Assert.Equal(1, JoystickController.CurrentControls["GunVertical"], 2);
		}
	}

	/// <summary>
	/// The bullet with the highest id, or a default pair with Key 0 and a null Value when there is
	/// none.
	/// </summary>
	static KeyValuePair<int, GameObject> NewestBullet()
	{
		return GameNetworkLogic.instance.gameObjects.Where(p => p.Value.GetComponent<Bullet>() != null).OrderBy(p => p.Key).LastOrDefault();
	}

	[Fact]
	public void ShotsGoOutAtTheFireRateAndLeaveTheBarrel()
	{
		using (Game game = new Game())
		{
			game.Play();
			PlayerController.instance.transform.position = new Vector3(15, 0, 1);
			game.scene.Touch(0, 300, 300);
			Stopwatch clock = null;
			int last = 0;
			for (int shot = 1; shot <= 3; shot++)
			{
				// Waits for a bullet newer than the last one seen; the clock starts at the first
				// bullet.
				game.Until(() => NewestBullet().Key > last);
				clock = clock ?? Stopwatch.StartNew();
				last = NewestBullet().Key;
				Transform bullet = NewestBullet().Value.transform;
				Vector3 spawned = bullet.position;
				game.Wait(0.05f);
				// Within 0.05 s of appearing, a bullet is less than 2 units from where it spawned,
				// so it starts at the barrel and does not jump.
				Assert.InRange((bullet.position - spawned).magnitude, 0, 2);
			}
			// The clock spans two intervals between shots plus a short wait, so 3 to 5 s means
			// about 1.5 to 2.5 s per shot.
			Assert.InRange(clock.Elapsed.TotalSeconds, 3, 5);
			// Exactly three fire lines on the server, one for each bullet seen.
			Assert.Equal(3, game.Count(": fire"));
		}
	}

	[Fact]
	public void FoodWithinReachIsEatenAndTheScoreRollsUp()
	{
		using (Game game = new Game())
		{
			game.Play();
			game.scene.Touch(0, 300, 300);
			Entity food;
			lock (game.server.world.sync)
			{
				food = game.server.world.Add("Food");
				// Placed right on our tank with a small radius, so it is within reach at once.
				food.position = PlayerController.instance.transform.position;
				food["radius"] = 0.2f;
			}
			game.Until(() => game.Count(": eat " + food.id) > 0);
			game.Until(() => !GameNetworkLogic.instance.gameObjects.ContainsKey(food.id));
			// The eaten food is gone from both sides: the client's objects and the server's world.
			Assert.False(game.server.world.entities.ContainsKey(food.id));
			game.Until(() => Game.TextOf("Score") == "1");
		}
	}

	[Fact]
	public void AFreeSkinIsStoredAndShownALockedOneWaitsForAShare()
	{
		using (Game game = new Game())
		{
			game.Connect();
			game.scene.Click("Skin1");
			game.Until(() => PlayerPrefsHandler.getCurrentSkin() == 1);
			// The chosen skin's button shows the selected sprite and the default skin's button
			// goes back to unselected.
			Assert.Equal("selected", GameObject.Find("Skin1").transform.Find("SkinButton").GetComponent<Image>().sprite.name);
			Assert.Equal("unselected", GameObject.Find("Skin0").transform.Find("SkinButton").GetComponent<Image>().sprite.name);
			Assert.Equal("skin1", GameObject.Find("TankPreview").GetComponent<Image>().sprite.name);
			Tank ours = game.Play();
			Assert.Equal("skin1", ours.renderer.Find("body/tankSkin").GetComponent<SpriteRenderer>().sprite.name);
			game.Kill();
			// After death, the menu preview still shows the stored skin.
			Assert.Equal("skin1", GameObject.Find("TankPreview").GetComponent<Image>().sprite.name);

			game.scene.Click("Skin4");
			// A locked skin only logs that it is blocked; sharing unlocks it, and the same click
			// then selects it.
			Assert.Contains("Skin4 is blocked", game.Output);
			game.scene.Click("facebookShareInent");
			Assert.Contains("Skins Enabled", Game.TextOf("Adblock"));
			game.scene.Click("Skin4");
			game.Until(() => PlayerPrefsHandler.getCurrentSkin() == 4);
			Assert.Equal("skin4", GameObject.Find("TankPreview").GetComponent<Image>().sprite.name);
		}
	}

	[Fact]
	public void AnAdblockerLocksTheSkinsAgain()
	{
		using (Game game = new Game("HAS_UNLOCKED\t1\nSKIN\t4\n"))
		{
			game.Connect();
			// Called directly, as the page's adblock check would call it: 0 locks the skins even
			// though HAS_UNLOCKED is stored, and 1 unlocks them again.
			SocialLinkManager.instance.onAdblockCheck(0);
			Assert.Equal("Disable Adblock for Skins", Game.TextOf("Adblock"));
			game.scene.Click("Skin5");
			Assert.Contains("Skin5 is blocked", game.Output);
			SocialLinkManager.instance.onAdblockCheck(1);
			Assert.Equal("Skins Enabled", Game.TextOf("Adblock"));
			// Once unlocked, Skin5's Blocker overlay is hidden.
			Assert.False(GameObject.Find("Skin5").transform.Find("Blocker").gameObject.activeSelf);
		}
	}

	[Fact]
	public void RemoveAdsIsAnsweredUnpaidUntilTheStoreCompletesIt()
	{
		using (Game game = new Game())
		{
			// The store's answer to initialization comes on a later frame and puts the placeholder
			// price on the button.
			game.Until(() => Game.TextOf("RemoveAds") == "(placeholder price)");
			game.scene.Click("RemoveAds");
			game.Wait(0.1f);
			Assert.Contains("Analytics event: PURCHASE_NO_ADS", game.Output);
			Assert.Contains("not paid", game.Output);
			Assert.True(Game.Shown("RemoveAds"));
			Assert.False(PlayerPrefsHandler.getHasUnlocked());

			// No frames pass before the checks below, so the purchase is handled within this call:
			// the button hides and the unlock is stored.
			UnityPurchasing.CompletePurchase(Purchasing.REMOVE_ADS);
			Assert.False(Game.Shown("RemoveAds"));
			Assert.True(PlayerPrefsHandler.getHasUnlocked());
		}
	}

	[Fact]
	public void EveryThirdPlayShowsAnAdUnlessUnlocked()
	{
		using (Game game = new Game("HAS_SEEN_TUTORIAL\t1\nADS_WATCHED\t2\n"))
		{
			// Starting the count at 2, the first Play in this run brings no ad and the second
			// does. The stub ad finishes at once, so play still starts afterwards.
			game.Play();
			Assert.DoesNotContain("Ad shown", game.Output);
			game.Kill();
			game.scene.Click("Play");
			Assert.Contains("Ad shown", game.Output);
			Assert.Contains("Analytics event: WATCH_AD", game.Output);
			game.Until(() => GameNetworkLogic.playing);
		}
		using (Game game = new Game("HAS_SEEN_TUTORIAL\t1\nADS_WATCHED\t3\nHAS_UNLOCKED\t1\n"))
		{
			// The count alone would call for an ad, but with HAS_UNLOCKED set none is shown.
			game.Play();
			Assert.DoesNotContain("Ad shown", game.Output);
		}
	}

	[Fact]
	public void MuteSilencesEffectsAndMusicAndTheMusicFollowsThePlay()
	{
		using (Game game = new Game())
		{
			game.Connect();
			Assert.Contains("Sound: menuMusic", game.Output);
			AudioSource music = MusicManager.instance.GetComponent<AudioSource>();
			for (int i = 0; i < 60; i++)
				Engine.Frame();
			// After 60 frames the menu music's volume stands at 0.5.
			Assert.Equal(0.5f, music.volume);
			game.Play();
			// A held finger keeps firing, which gives a steady stream of shoot sounds to count.
			game.scene.Touch(0, 300, 300);
			game.Until(() => game.Count("Sound: inGameMusic") == 1 && game.Count("Sound: shoot") > 0);

			game.scene.Click("Mute");
			Assert.False(PlayerPrefsHandler.getIsSoundEnabled());
			Assert.Equal("muted", GameObject.Find("Mute").GetComponent<Image>().sprite.name);
			int sounds = game.Count("Sound: ");
			game.Until(() => game.Count(": fire") >= 2);
			game.Wait(0.3f);
			// Two more shots go by after muting with no new Sound line, and the music volume is 0.
			Assert.Equal(sounds, game.Count("Sound: "));
			Assert.Equal(0, music.volume);

			game.scene.Click("Mute");
			Assert.True(PlayerPrefsHandler.getIsSoundEnabled());
			// Unmuting brings the shoot sounds back.
			game.Until(() => game.Count("Sound: shoot") > 1);
		}
		using (Game game = new Game("SOUND_ENABLED\t0\n"))
		{
			game.Play();
			game.scene.Click("Mute");
			game.Wait(0.5f);
			AudioSource music = MusicManager.instance.GetComponent<AudioSource>();
			// The game starts muted; unmuting during play leaves the music both playing and
			// audible.
			Assert.True(music.time > 0 && music.volume > 0);
		}
	}

	[Fact]
	public void EachLinkOpensItsUrlAndSendsItsEvent()
	{
		using (Game game = new Game())
		{
			Engine.Frame();
			string[][] links = {
				new[] { "openWebsiteIntent", "http://studio.example", "WEBSITE" },
				new[] { "openAndroidIntent", "market://details?id=", "ANDROID_APP_INTENT" },
				new[] { "openShipWreckedIntent", "market://details?id=", "SHIP_WRECKED OPEN_INTENT=SHIP_WRECKED" },
				new[] { "openWizardRoyaleIntent", "market://details?id=", "WIZARD_ROYALE OPEN_INTENT=WIZARD_ROYALE" },
				new[] { "openWarInIntent", "market://details?id=", "WARIN_SPACE OPEN_INTENT=WARIN_SPACE" },
				new[] { "openRedditIntent", "https://www.reddit.com/", "REDDIT" },
				new[] { "openDiscordIntent", "https://discord.gg/", "DISCORD" },
				new[] { "openFacebookIntent", "fb://page/", "FACEBOOK" },
				new[] { "facebookShareInent", "https://www.facebook.com/sharer/", "SHARED" } };
			foreach (string[] link in links)
			{
				int opened = game.Count("Open URL: " + link[1]);
				game.scene.Click(link[0]);
				Assert.Equal(opened + 1, game.Count("Open URL: " + link[1]));
				// TrimEnd drops any trailing '\r' that splitting on '\n' leaves, so the whole
				// event line, with any data, must match exactly.
				Assert.Equal("Analytics event: " + link[2], game.Output.Split('\n').Last(l => l.StartsWith("Analytics event: ")).TrimEnd());
			}
			// The example is a desktop player, where the store and app links fall back to the web.
			Assert.Equal(4, game.Count("Open URL: https://play.google.com/store/apps/details?id="));
			Assert.Equal(1, game.Count("Open URL: https://www.facebook.com/pg/"));
		}
	}

	[Fact]
	public void TheMenuBarrelTurnsTowardTheMouse()
	{
		using (Game game = new Game())
		{
			game.scene.Run("mouse 1280 360");
			Transform barrel = GameObject.Find("BarrelPreview").transform;
			game.Until(() => Math.Abs(barrel.eulerAngles.z - 90) < 0.01f);
			game.scene.Run("mouse 640 0");
			// Euler angles read back between 0 and 360, so a heading of zero can show as either
			// end.
			game.Until(() => Math.Abs(barrel.eulerAngles.z) < 0.01f || Math.Abs(barrel.eulerAngles.z - 360) < 0.01f);
		}
	}

	[Fact]
	public void TheLeaderboardListsTheTanksAndOurLine()
	{
		using (Game game = new Game())
		{
			game.Play("Ann");
			lock (game.server.world.sync)
				game.Ours().tank["size"] = 5f;
			// Setting the size on the server is enough to move us to the top row with value 5.
			game.Until(() => Game.TextOf("Item0") == "Ann : 5");
			Assert.Equal("Bot : 1", Game.TextOf("Item1"));
			// A row with no tank in it shows an empty name and 0.
			Assert.Equal(" : 0", Game.TextOf("Item2"));
			// The Us line repeats our own entry apart from the ranked rows.
			Assert.Equal("Ann : 5", Game.TextOf("Us"));
		}
	}
}
