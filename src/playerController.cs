/*
 * Drives the local tank from joystick axes while GameNetworkLogic.playing is set. Each frame it
 * turns the barrel, turns and moves this transform toward the stick, keeps it inside the map
 * radius, throttles position and fire messages, requests nearby food and eases the camera size.
 * setPlayer makes the tank a child of this transform, so moving the controller moves the tank;
 * movement speed and fire rate drop as the tank's radius grows.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public interface playerController
{
    void setPlayer(GameObject go);
    void sendPosition();
}

public class PlayerController : MonoBehaviour, playerController
{
	public static PlayerController instance;

	private float barrelRotation = 0;
	private float curAngle = 0;
	private float deadzone = 0.3f;
	/// <summary>
	/// Two degrees in radians, the most the hull turns per frame.
	/// </summary>
	private float turnSpeed = (float)(2 * Math.PI / 180);
	private float moveSpeed = 5;
	public static float sizeMultiplier = 1 / (2 * Mathf.PI);
	private Vector2 lastSentPosition = new Vector2(0, 0);
	private float lastSentAngle = 0;
	private float lastSentBarrelAngle = 0;
	private float fireRate = 2;
	/// <summary>
	/// Radius scales for slowing: a tank of radius 400 moves at 0.95 of full speed, and one of
	/// radius 1400 waits 1/0.9 of the base interval between shots.
	/// </summary>
	public static float movementHalflife = 400f;
	public static float shootHalflife = 1400;
	private int ticksInSec = 10000000;

	public Transform tank;

	private float gunTurnSpeed = 3.0f;

	public bool justSentMovement = false;

	public bool lastFlipped;

	// Use this for initialization
	public void Start ()
	{
		PlayerController.instance = this;
	}

	public void setInitialPos (Vector3 pos)
	{

		transform.position = pos;
		if (tank != null)
			tank.GetComponent<Tank> ().pos = new Vector3 (0, 0, 0);

	}

	private void doMovement ()
	{
		if (!JoystickController.CurrentControls.ContainsKey ("Horizontal") ||
		    !JoystickController.CurrentControls.ContainsKey ("Vertical"))
		{
			return;
		}

		float x = JoystickController.CurrentControls ["Horizontal"];
		float y = JoystickController.CurrentControls ["Vertical"];

		// For example, at radius 800, 0.95^2 = 0.9025, so moveSpeed is about 4.51.
		float movementHalflifeSensetivity = Mathf.Pow (0.95f, tank.GetComponent<Tank> ().radius / movementHalflife);
		float shootHalflifeSensetivity = Mathf.Pow (0.9f, tank.GetComponent<Tank> ().radius / shootHalflife);
		moveSpeed = 5 * movementHalflifeSensetivity;


		// The deadzone tests |x|+|y|, so a diagonal of 0.2, 0.2 (sum 0.4) moves the tank but 0.25,
		// 0 does not.
		if (Mathf.Abs (x) + Mathf.Abs (y) >= deadzone)
		{
			float aimingAngle = Mathf.Atan2 (y, x);

			curAngle = tank.transform.Find ("renderer").eulerAngles.z * Mathf.Deg2Rad;

			float angleDifference = MathFunctions.angleDifference (aimingAngle, curAngle);

			float moveMultiplier = 1;
			// A stick more than 90 degrees off the heading counts as reverse: the target flips by
			// 180 degrees and the tank backs up, so it never turns more than 90 degrees.
			if (angleDifference > Mathf.PI / 2)
			{
				angleDifference -= Mathf.PI;
				moveMultiplier = -1;
			}
			if (angleDifference < -Mathf.PI / 2)
			{
				angleDifference += Mathf.PI;
				moveMultiplier = -1;
			}

			if (Mathf.Abs (angleDifference) < turnSpeed)
				curAngle += angleDifference;
			else
				curAngle += turnSpeed * Mathf.Sign (angleDifference);

			tank.transform.Find ("renderer").eulerAngles = new Vector3 (0, 0, curAngle * Mathf.Rad2Deg);

			// Speed falls linearly with the remaining turn: on heading gives full speed, 45
			// degrees off gives half, and 90 degrees gives none.
			float movementPercentage = (1 - Mathf.Abs (angleDifference / (Mathf.PI / 2))) * moveMultiplier;

			Vector2 moveDelta = MathFunctions.Vector2FromAngle (curAngle) * (movementPercentage * moveSpeed * Time.deltaTime);

			transform.position += (Vector3)moveDelta;
		}


		// Outside the map circle, the position is pulled back onto the edge along the same
		// bearing.
		if (transform.position.sqrMagnitude > MapRadius.mapRadius * MapRadius.mapRadius)
		{
			float angle = Mathf.Atan2 (transform.position.y, transform.position.x);
			transform.position = new Vector3 (Mathf.Cos (angle) * MapRadius.mapRadius, Mathf.Sin (angle) * MapRadius.mapRadius, 0);
		}


		float shootingAngle = barrelRotation;
		long time = DateTime.Now.Ticks;

		// Sends at most every 0.2 seconds, and only if the heading, position or barrel changed or
		// a shot is due.
		if (time - timeSinceLastPositionUpdate > 0.2f * ticksInSec)
		{

			if (lastSentAngle != curAngle ||
			    (new Vector2 (transform.position.x, transform.position.y) - lastSentPosition).sqrMagnitude > 0 ||
			    shootingAngle != lastSentBarrelAngle ||
			    time - timeSinceLastFireUpdate > fireRate * ticksInSec / shootHalflifeSensetivity)
			{
				justSentMovement = true;
				lastSentPosition = new Vector2 (transform.position.x, transform.position.y);
				lastSentAngle = curAngle;
				lastSentBarrelAngle = shootingAngle;

				if (Networking.instance != null && Networking.instance.canSend ())
				{
					Networking.gameSendPosition (transform.position.x, transform.position.y, curAngle, Mathf.Deg2Rad * shootingAngle);
					// Fire is sent only after the radius-scaled interval, 2 seconds by default,
					// has passed since the last shot.
					if (time - timeSinceLastFireUpdate > fireRate * ticksInSec / shootHalflifeSensetivity)
					{
						ConstsSounds.instance.playShootSound (transform, 0.1f);
						Networking.gameSendFire ();
						timeSinceLastFireUpdate = time;
					}
				}

				timeSinceLastPositionUpdate = time;
			}

		}
		// For example, radius 16 with Logic.sizeMultiplier 0.1 gives 1 + 4 / 2 × 0.1 = 1.2.
		float eatingRadius = 1 + Mathf.Sqrt(tank.GetComponent<Tank>().radius) / 2 * Logic.sizeMultiplier;
		// Each frame, every food object within that distance sends an eat request with its id.
		foreach(KeyValuePair<int, GameObject> go in GameNetworkLogic.instance.gameObjects)
		{
			if (go.Value.CompareTag("Food"))
			{
				if((go.Value.transform.position - transform.position).magnitude < eatingRadius)
				{
					ConstsSounds.instance.playEatSound(transform, 0.6f);
					Networking.gameSendEat(go.Key);
				}
			}
		}
	}

	private void doGunMovement ()
	{
		if (!JoystickController.CurrentControls.ContainsKey ("GunHorizontal") ||
		    !JoystickController.CurrentControls.ContainsKey ("GunVertical"))
		{
			return;
		}

		float x = JoystickController.CurrentControls ["GunHorizontal"];
		float y = JoystickController.CurrentControls ["GunVertical"];

		if (Mathf.Abs (x) + Mathf.Abs (y) < deadzone)
		{
			return;
		}

		float angle = Mathf.Atan2 (y, x) * Mathf.Rad2Deg;

		float barrelAngle = barrelRotation;
		// Brings the stick angle within 180 degrees of the barrel so the barrel takes the shorter
		// way round; for example, 350 against a barrel at 10 becomes -10.
		while (angle < barrelAngle - 180)
			angle += 360;

		while (angle > barrelAngle + 180)
			angle -= 360;

		if (Mathf.Abs (angle - barrelAngle) < gunTurnSpeed)
		{
			barrelAngle = angle;
		}
		else
		{
			barrelAngle += gunTurnSpeed * Mathf.Sign (angle - barrelAngle);
		}

        
		// Both angles are wrapped into 0 to 360; % keeps the sign, hence the added 360.
		angle %= 360;
		barrelAngle %= 360;
		if (angle < 0)
			angle += 360;
		if (barrelAngle < 0)
			barrelAngle += 360;

        
		barrelRotation = barrelAngle;
		tank.transform.Find ("BarrelRotator").eulerAngles = new Vector3 (0, 0, barrelRotation);
	}

	// Update is called once per frame
	private void Update ()
	{
		if (!GameNetworkLogic.playing)
			return;
        
		justSentMovement = false;
		doGunMovement ();
		doMovement ();
		doCamera ();
	}

	private long timeSinceLastPositionUpdate;
	private long timeSinceLastFireUpdate;

	private float targetCameraSize = 8.5f;
	private float camScaler = 10f;

	public void doCamera ()
	{
		targetCameraSize = getCamSize ();
		Camera cam = instance.tank.Find ("Main Camera").GetComponent<Camera> ();
		cam.orthographicSize = (targetCameraSize + cam.orthographicSize * 15) / 16;


		if (!GameNetworkLogic.playing)
		{
			Consts.instance.Background.transform.Translate(new Vector3(-1*Time.deltaTime, 0, 0));

			if(Consts.instance.Background.transform.localPosition.x < -400)
			{
				Consts.instance.Background.transform.Translate(new Vector3(400, 0, 0));
			}
		}
		Consts.instance.Background.transform.position = new Vector3(0, 0, 10);
	}

	public float getCamSize ()
	{
		Camera cam = GameObject.Find ("Main Camera").GetComponent<Camera> ();
		// For example, a 1920x1080 camera gives 0.99^0.5625, which is below 1, so the modifier
		// becomes 0.98^1.78 ≈ 0.965.
		float modifier = Mathf.Pow (0.99f, (float)cam.pixelHeight / (float)cam.pixelWidth);

		if (modifier < 1)
		{
			modifier = Mathf.Pow (0.98f, (float)cam.pixelWidth / (float)cam.pixelHeight);
		}

		float myRad = tank.GetComponent<Tank>().radius;
		// radius × 0.95^radius peaks near radius 19.5; for example, radius 10 gives 10 × 0.599 =
		// 5.99 before the screen and scaler factors.
		return modifier * camScaler * (Mathf.Pow (0.95f, myRad) * myRad);
	}

	public void setPlayer (GameObject go)
	{
		tank = go.transform;
		tank.SetParent (transform);

		
		foreach (entitySmoothingScript s in tank.GetComponentsInChildren<entitySmoothingScript>())
			s.enabled = false;
	}

	public void sendPosition()
	{
		Networking.gameSendPosition(transform.position.x, transform.position.y, curAngle, Mathf.Deg2Rad * barrelRotation);
	}
}
