/*
 * Sizes an absorber sprite from a radius and tints it from green toward red by its hit count.
 */
using UnityEngine;
public class Absorber : MonoBehaviour {

	public void setRadius(float radius)
	{
		radius *= 7.5f;
		transform.localScale = new Vector3(radius, radius);
	}

	public void setHitCount(byte hits)
	{
		// Vector3.Lerp clamps the percent, so 10 or more hits stay fully red, and 5 hits gives the
		// colour (128,128,16).
		float colorMod = hits/10.0f;
		GetComponent<SpriteRenderer>().color = colorLerp(new Vector3(16, 240, 16), new Vector3(240, 16, 16), colorMod);
	}

	public static Color colorLerp(Vector3 c1, Vector3 c2, float percent)
	{
		Vector3 c = Vector3.Lerp(c1, c2, percent);
		return new Color(c.x/255.0f, c.y/255.0f, c.z/255.0f);
	}
}
