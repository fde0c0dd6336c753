/*
 * Each frame scales this object from the x scale of the player renderer and of a reference
 * transform, doing nothing until the renderer is set.
 */
#pragma warning disable 1574
#pragma warning disable 1591

using UnityEngine;

internal class scaleClone : MonoBehaviour {

	public Transform myScaleRef;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		if (Logic._PlayerRenderer == null)
			return;

		float theirScale = Logic._PlayerRenderer.transform.localScale.x;
		float myScale = myScaleRef.localScale.x;
		
		// For example, theirs 4 and mine 8 give (4 + 24) / 4 = 7, so the scale becomes 0.35.
		float desiredScale = (theirScale + myScale * 3) / 4;
		if (myScale == 0)
			desiredScale = 0;
		
		gameObject.transform.localScale = new Vector3 (0.05f * desiredScale, 0.05f * desiredScale, 1);
	}
}
