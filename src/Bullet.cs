/*
 * Moves a bullet in a straight line from initialPos at constant velocity, blending from
 * adjustedPos onto that path during the first second after spawn.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	public Vector3 velocity;
	public Vector3 initialPos;
	public Vector3 adjustedPos;
	private float catchupTime = 1.0f;

	public float timeSinceSpawn;
	public bool isDestroyed;
	public bool spawnFrame;
	
	private byte _skin;
	public byte skin
	{
		get { return _skin; }
		set
		{
			transform.Find("Renderer").GetComponent<SpriteRenderer>().sprite = SkinManager.instance.getSkin(value);
			transform.Find("Detail").GetComponent<SpriteRenderer>().color = SkinManager.instance.getColor(value);
			_skin = value;
		}
	}

	public void Awake()
	{
		spawnFrame = false;
		isDestroyed = false;
	}
	void Update()
	{
		timeSinceSpawn += Time.deltaTime;
		if (timeSinceSpawn == 0) return;
		// Before catchupTime it lerps from adjustedPos toward the point the bullet should reach at
		// one second, so at 0.5 s it sits halfway between the two.
		if (timeSinceSpawn < catchupTime)
		{
			transform.position = Vector3.Lerp(adjustedPos, (velocity * catchupTime) + initialPos, timeSinceSpawn / catchupTime);
		}
		else
		{
			transform.position = (velocity * timeSinceSpawn) + initialPos;
		}
	}
}
