using UnityEngine;
public class Consts : MonoBehaviour
{
	public GameObject Entities;
	public GameObject PlayerPrefab;
	public GameObject BulletPrefab;
	public GameObject FoodPrefab;
	public GameObject AbsorberPrefab;
	public GameObject CircleBounds;
	public GameObject Background;
    public RollingText Score;

    /// <summary>
    /// Set in Start, so other scripts reading it in their own Start may still find it null.
    /// </summary>
    public static Consts instance;

	// Use this for initialization
	void Start () {
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
