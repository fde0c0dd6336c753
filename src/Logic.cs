/*
 * Holds static game state shared with other scripts. Each frame it eases the tank's child camera
 * toward a size derived from mySize and the aspect ratio. While connected, not playing and on
 * first load, it scrolls the background; otherwise it pins the background at depth 10.
 */
using UnityEngine;
using System.Collections.Generic;

public class Logic : MonoBehaviour
{
	public static PlayerController player;
	public GameObject mainCamera;
	public GameObject backgroundGO;

	public static int mySize = 100;
	public static float sizeMultiplier = 0.1f;

	public static float ping = 100f;

	public static Dictionary<int, GameObject> entities = new Dictionary<int, GameObject>();

	public static bool connected = false;
	public static bool playing = false;
	
	public static bool playerActive = false;

	public static Transform _PlayerRenderer;

	public int playsBeforeFirstAd = 3;

	private int numPlays;
	public bool soundOnBeforeAd;
	public static new string name;
	private long lastAdShowTime;

	public GameObject playerPrefab;
	public GameObject foodPrefab;
	public GameObject absorberPrefab;
	public GameObject bulletPrefab;
	public GameObject colorPrefab;

	public GameObject audioSrcPrefab;
	
	public GameObject shotParticlesPrefab;
	public GameObject deathParticlesPrefab;

	private bool firstLoad = true;

	public GameObject ioGamesLink;
	public GameObject pokiGamesLink;
	public GameObject googlePlayLink;
	public GameObject appleStoreLink;
	
	public static Logic instance;

	public GameObject adTestButton;

	public void clearPrefs()
	{
		PlayerPrefs.DeleteAll();
	}

	void Start()
	{

	}


	
	public void ConnectedStatus(bool connected)
	{
	}

	public void OnPlaying(bool playing)
	{
	}

	public float getCamSize()
	{
		Camera cam = GameObject.Find("Main Camera").GetComponent<Camera>();
		float ratio = (float)cam.pixelWidth / cam.pixelHeight;
		// A zero-width camera gives a ratio of 0, and 0.1 keeps the division finite.
		if (ratio <= 0)
			ratio = 0.1f;

		// For example, at 16:9 with mySize 100: 7.5 / 1.778 × (1 + 10 × 0.1 / π) ≈ 5.56, plus 1.6
		// gives about 7.16.
		return 1.6f + 7.5f / (ratio) * (1 + Mathf.Sqrt(mySize) * sizeMultiplier / Mathf.PI);
	}

	public void OnGameRemoveEntity(int id)
	{
		// Unknown ids are ignored; a known id is removed from entities whether or not its object
		// still exists.
		if (!entities.ContainsKey(id))
			return;

		if (entities[id] != null)
			Destroy(entities[id]);
		entities.Remove(id);
	}

	float targetCameraSize = 8.5f;


	public void Update()
	{

		targetCameraSize = getCamSize();
		Camera cam = PlayerController.instance.tank.Find("Main Camera").GetComponent<Camera>();
		// Moves one sixteenth of the way to the target each frame; for example, from 8 toward 16
		// it becomes 8.5.
		cam.orthographicSize = (targetCameraSize + cam.orthographicSize * 15) / 16;


		if (!playing && connected && firstLoad)
		{
			Consts.instance.Background.transform.Translate(new Vector3(-1 * Time.deltaTime, 0, 0));

			// Once the scrolling background passes -400, it is moved 400 units back so it loops.
			if (Consts.instance.Background.transform.localPosition.x < -400)
			{
				Consts.instance.Background.transform.Translate(new Vector3(400, 0, 0));
			}
		}
		else
			Consts.instance.Background.transform.position = new Vector3(0, 0, 10);
	}

	public void toggleVisibility(GameObject go)
	{
		go.SetActive(!go.activeSelf);
	}
}
