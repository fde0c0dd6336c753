/*
 * Draws a closed ellipse once at startup through the same object's LineRenderer, in local space.
 */
#pragma warning disable 1591

using UnityEngine;

public class Circle : MonoBehaviour {
	public int segments;
	public float xradius;
	public float yradius;
	LineRenderer line;

	void Start () {
		line = GetComponent<LineRenderer>();

		line.SetVertexCount (segments+1);
		line.useWorldSpace = false;
		CreatePoints ();
	}

	void CreatePoints () {
		float x;
		float y;
		float z = 0f;

		float angle = 20f;

		for (int i = 0; i < (segments + 1); i++) {
			x = Mathf.Sin (Mathf.Deg2Rad * angle) * xradius;
			y = Mathf.Cos (Mathf.Deg2Rad * angle) * yradius;

			line.SetPosition (i, new Vector3 (x, y, z));

			// With 4 segments the angles run 20, 110, 200, 290 and 380 degrees, so the fifth point
			// repeats the first and closes the loop.
			angle += (360f / segments);
		}
	}

}
