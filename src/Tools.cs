using UnityEngine;

public class Tools : MonoBehaviour {
    // Use this for initialization
    void Start () {
		
	}

    /// <summary>
    /// Erases every PlayerPrefs key, so name, skin, unlock, tutorial and sound all return to their
    /// defaults.
    /// </summary>
    static void clearPlayerPrefs() {
        PlayerPrefs.DeleteAll();
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
