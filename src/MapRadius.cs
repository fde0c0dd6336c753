/*
 * Keeps the server's map radius and eases the displayed boundary toward it by a twentieth each
 * frame, starting from the first reported value.
 */
#pragma warning disable 1591

using UnityEngine;

public class MapRadius : MonoBehaviour
{
	public static float realMapRadius;
	public static float mapRadius = 0;

	public static void setRaius(float radius)
	{
		MapRadius.realMapRadius = radius;

		if (MapRadius.mapRadius == 0)
		{
			MapRadius.mapRadius = radius;
		}
	}

	public void Update()
	{
		mapRadius = (mapRadius * 19 + realMapRadius) / 20;

		Consts.instance.CircleBounds.transform.localScale = new Vector3(mapRadius, mapRadius, 1);
	}
}
