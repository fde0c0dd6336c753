/*
 * Runs an on-screen virtual stick: each frame it finds the touch belonging to its finger, moves
 * the thumb image toward it and writes normalized axis values into the shared static
 * CurrentControls dictionary. setAxis must run before Update, since it assigns the axis names used
 * as keys. The first registered stick takes Horizontal/Vertical and a later one takes
 * GunHorizontal/GunVertical; OnDisable removes a stick from currentlyActive. Finger id -1 means
 * unclaimed, and 999 is skipped by every lookup, leaving the stick centred.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class JoystickController : MonoBehaviour
{
	[SerializeField] private GameObject ThumbstickImage;
	private bool down;
	private string horizontalAxis;
	private string verticalAxis;
	public static Dictionary<string, float> CurrentControls = new Dictionary<string, float>();
	public static List<JoystickController> currentlyActive = new List<JoystickController>();

	public GameObject debugObj;

	private float minDistToMove = 0.05f;

	private Vector2 initalMousePosition = new Vector2();
	private bool initalDown;
	private int fingerID = -1;

	public bool firstTouch = false;

	private void Start () { }

	public void OnDisable()
	{
		currentlyActive.Remove(this);
	}

	public void setAxis(int num)
	{
		bool ShouldUseSecondaryAxis = false;
		// Any registered stick already on Horizontal pushes this one onto the gun axes, so the
		// order of setAxis calls decides which stick gets which pair.
		foreach (var joystick in currentlyActive)
		{
			if (joystick.horizontalAxis == "Horizontal")
			{
				ShouldUseSecondaryAxis = true;
				break;
			}
		}
		if (ShouldUseSecondaryAxis)
		{
			horizontalAxis = "GunHorizontal";
			verticalAxis = "GunVertical";
		}
		else
		{
			horizontalAxis = "Horizontal";
			verticalAxis = "Vertical";
		}

		fingerID = num;
		currentlyActive.Add(this);
	}
	private void Update ()
	{
		int touchCount = Input.touchCount;

		Vector2? mousePos = null;

		// A claimed finger that no longer appears among the touches has lifted, so the stick is
		// released for a new touch.
		if (fingerID >= 0 && fingerID != 999)
		{
			bool found = false;
			for (int i = 0; i < touchCount; i++)
			{
				if (Input.GetTouch(i).fingerId == fingerID)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				fingerID = -1;
			}
		}

		if (fingerID == -1)
		{
			// An unclaimed stick takes the first touch whose position lies inside its rect.
			for (int i = 0; i < touchCount; i++)
			{
				if (isInElement(Input.GetTouch(i).position))
				{
					fingerID = Input.GetTouch(i).fingerId;
					break;
				}
			}
		}

		if (debugObj != null)
		{
			debugObj.GetComponent<Text>().text = "" + fingerID;
		}

		if (fingerID != -1 && fingerID != 999)
		{
			// Touch indexes shift when a finger lifts, so the touch is looked up by its fingerId.
			for (int i = 0; i < touchCount; i++)
			{
				if (Input.GetTouch(i).fingerId == fingerID)
				{
					mousePos = Input.GetTouch(i).position;
				}
			}

			if (debugObj != null)
			{
				debugObj.GetComponent<Text>().text = "" + fingerID + "detected";
			}
		}
		
		updateThumbStickPosition(mousePos);
	}

	private void updateThumbStickPosition(Vector2? position)
	{
		Vector2 center = getCenter();
		if (!position.HasValue) position = center;
		Vector2 mousePos = position.Value;
		Rect rect = getRect();

		// maximum range between inner and outer
		float maxDistInner = rect.width / 3;

		Vector2 diff = mousePos - center;
		CurrentControls[horizontalAxis] = 0;
		CurrentControls[verticalAxis] = 0;

		float angle = Mathf.Atan2(diff.y, diff.x);
		// Distance is measured in units of maxDistInner and capped at 1: with a 300 px wide rect
		// the thumb travels 100 px, and a touch 50 px right of centre gives 0.5 on the horizontal
		// axis and 0 on the vertical one.
		float dist = (diff.magnitude) / maxDistInner;
		if (dist > 1) dist = 1;
		// inside?
		if (dist < 1)
		{
			ThumbstickImage.transform.position = mousePos;
		}
		else
		{
			// At or past the limit, the thumb is clamped to the circle of radius maxDistInner
			// along the touch direction.
			Vector2 currentOffset = new Vector3(
				center.x + Mathf.Cos(angle) * maxDistInner,
				center.y + Mathf.Sin(angle) * maxDistInner, ThumbstickImage.transform.position.z);

			ThumbstickImage.transform.position = currentOffset;
		}

		CurrentControls[horizontalAxis] = Mathf.Cos(angle) * dist;
		CurrentControls[verticalAxis] = Mathf.Sin(angle) * dist;
	}

	private bool isInElement(Vector2 pos)
	{
		// Rect.Contains ignores z, so the 10 has no effect on the test.
		return getRect().Contains(new Vector3(pos.x, pos.y, 10));
	}

	private Rect getRect()
	{
		Rect rect = GetComponent<RectTransform>().rect;
		// The rect is in canvas units; scaled by the canvas it is in screen pixels, as the position is.
		float scale = GetComponentInParent<Canvas>().scaleFactor;
		rect = new Rect(rect.x * scale, rect.y * scale, rect.width * scale, rect.height * scale);
		rect.position += (Vector2)GetComponent<RectTransform>().position;
		return rect;
	}

	private Vector2 getCenter()
	{
		return getRect().center;
	}

	public float angleFromCenter()
	{
		return Mathf.Atan2(ThumbstickImage.transform.position.y - ThumbstickImage.transform.parent.position.y,
			ThumbstickImage.transform.position.x - ThumbstickImage.transform.parent.position.x);
	}

	public bool awayFromCenter(float threshhold)
	{
		// distFromCenter is a squared distance, so the threshold is squared as well; a threshold
		// of 2 compares against 4.
		return distFromCenter() > threshhold*threshhold;
	}

	public float distFromCenter()
	{
		return (ThumbstickImage.transform.position - ThumbstickImage.transform.parent.position).sqrMagnitude;
	}
}
