using System.Collections;
using UnityEngine;

/// <summary>
/// Hands its object to GamePrefabBatcher.Destroy killTime seconds after it was added.
/// </summary>
public class RemoveAfterTime : MonoBehaviour
{
	public float killTime;

	IEnumerator Start() {
		yield return new WaitForSeconds(killTime);
		Destroy(this);
		GamePrefabBatcher.Destroy(gameObject);
	}
}
