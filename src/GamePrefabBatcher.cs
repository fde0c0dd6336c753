using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a pool per prefab, so objects that come and go are handed out again rather than built anew.
/// </summary>
public class GamePrefabBatcher
{
	static Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
	static Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

	public static GameObject GetInstance(GameObject prefab, Transform parent, Vector3 position) {
		GameObject go = null;
		Stack<GameObject> pool;
		if (pools.TryGetValue(prefab, out pool)) {
			while (go == null && pool.Count > 0)
				go = pool.Pop();
		}
		if (go == null) {
			go = Object.Instantiate(prefab);
			prefabOf.Add(go, prefab);
		}
		go.transform.SetParent(parent);
		go.transform.position = position;
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// An object made here goes back to its pool, inactive under Consts.instance.Entities; any other is destroyed.
	/// </summary>
	public static void Destroy(GameObject go) {
		GameObject prefab;
		if (go == null || !prefabOf.TryGetValue(go, out prefab)) {
			Object.Destroy(go);
			return;
		}
		go.SetActive(false);
		go.transform.SetParent(Consts.instance.Entities.transform);
		if (!pools.ContainsKey(prefab))
			pools.Add(prefab, new Stack<GameObject>());
		pools[prefab].Push(go);
	}
}
