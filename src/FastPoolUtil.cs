using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Light pools of short-lived objects (effects), keyed by prefab name.
/// </summary>
public static class FastPoolUtil {
	private static readonly Dictionary<string, Stack<GameObject>> s_Pools = new Dictionary<string, Stack<GameObject>>();

	public static GameObject Spawn(GameObject aPrefab, Transform aParent) {
		Stack<GameObject> pool;
		GameObject go = null;
		if (s_Pools.TryGetValue(aPrefab.name, out pool)) {
			while (go == null && pool.Count > 0) {
				go = pool.Pop();
			}
		}
		if (go == null) {
			go = Object.Instantiate(aPrefab, aParent);
			go.name = aPrefab.name;
		} else {
			go.transform.SetParent(aParent);
		}
		go.SetActive(true);
		return go;
	}

	public static void Despawn(GameObject aObject) {
		Stack<GameObject> pool;
		if (!s_Pools.TryGetValue(aObject.name, out pool)) {
			pool = new Stack<GameObject>();
			s_Pools[aObject.name] = pool;
		}
		aObject.SetActive(false);
		if (!pool.Contains(aObject)) {
			pool.Push(aObject);
		}
	}

	public static void ClearAllPool() {
		foreach (Stack<GameObject> pool in s_Pools.Values) {
			foreach (GameObject go in pool) {
				if (go != null) {
					Object.Destroy(go);
				}
			}
		}
		s_Pools.Clear();
	}
}
