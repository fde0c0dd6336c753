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
			Assert.Equal("Connecting...", Game.TextOf("Play"));
			game.scene.Click("Play");
			Assert.Contains("Play is not interactable", game.Output);
			Assert.False(Game.Shown("Tutorial"));
			game.Connect();
			Assert.Equal("Play", Game.TextOf("Play"));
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
			game.Wait(0.3f);
			Assert.Equal(0, game.Count(": spawn"));
			game.scene.Click("Tutorial");
			game.Until(() => GameNetworkLogic.playing && PlayerController.instance.tank != null);
			Assert.Equal(1, game.Count(": spawn \"Ann\""));
			Assert.Equal("Ann", PlayerPrefsHandler.getName());
			Assert.False(Game.Shown("PregameWindow"));
			Assert.True(Game.Shown("InGameWindow"));
			Tank ours = PlayerController.instance.tank.GetComponent<Tank>();
			Assert.Equal("Ann", ours.name);
			Assert.Same(ours.transform, GameNetworkLogic.instance.camera.parent);

			// Untouched, the tank's position still goes out every 0.2 s.
			int moves = game.Count(": move");
			game.Wait(1);
			Assert.InRange(game.Count(": move") - moves, 3, 6);

			game.Kill();
			Assert.False(Game.Shown("InGameWindow"));
			game.scene.Click("Play");
			Assert.False(Game.Shown("Tutorial"));
			game.Until(() => GameNetworkLogic.playing);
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
			game.Until(() => (float)game.server.world.entities.Values.First(e => e.def.name == "Tank").position.x > start + 1);
			game.Until(() => controller.position.magnitude > MapRadius.mapRadius - 0.01f, 15);
			game.Wait(0.5f);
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
			game.scene.Touch(1, 900, 300);
			game.scene.Touch(1, 900, 400);
			game.Until(() => Math.Abs(ours.barrel.eulerAngles.z - 90) < 0.01f);
			game.Until(() => Math.Abs((float)game.Ours().tank["barrelAngle"] - Mathf.PI / 2) < 0.001f);
			Assert.Equal(0, ours.renderer.eulerAngles.z);
		}
	}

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
				game.Until(() => NewestBullet().Key > last);
				clock = clock ?? Stopwatch.StartNew();
				last = NewestBullet().Key;
				Transform bullet = NewestBullet().Value.transform;
				Vector3 spawned = bullet.position;
				game.Wait(0.05f);
				Assert.InRange((bullet.position - spawned).magnitude, 0, 2);
			}
			Assert.InRange(clock.Elapsed.TotalSeconds, 3, 5);
			Assert.Equal(3, game.Count(": fire"));
		}
	}
}
