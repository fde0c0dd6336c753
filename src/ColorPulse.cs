/*
 * Fades an Image between two colors and back continuously, taking timeS seconds per direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPulse : MonoBehaviour {

	[SerializeField]
	Color firstcolor = Color.red;
	[SerializeField]
	Color secondColor = Color.red;
	[SerializeField]
	float timeS = 2;
	[SerializeField]
	Image toSet;

	float timeStart;
	bool current;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		// For example, with timeS 2 and one second elapsed, the blend is 0.5.
		float currentBlend = ((Time.fixedTime - timeStart) / timeS);
		if (current) {
			toSet.color = Color.Lerp (firstcolor, secondColor, currentBlend);
		} else {
			toSet.color = Color.Lerp (secondColor, firstcolor, currentBlend);
		}
		// On reaching 1, the direction flips and timing restarts from now.
		if (currentBlend >= 1) {
			current = !current;
			timeStart = Time.fixedTime;
		}
	}
}
