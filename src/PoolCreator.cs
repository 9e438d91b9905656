using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of its prefabs under its own object. Objects are told apart by name: a
/// copy is named after its prefab, and a returned object the pool never made joins the pool of
/// its name.
/// </summary>
public class PoolCreator : MonoBehaviour {
	[Serializable]
	public class PoolItem {
		public GameObject m_Prefab;
		public int m_Count;
	}

	public List<PoolItem> m_Pools = new List<PoolItem>();

	private readonly Dictionary<string, Stack<GameObject>> m_Free = new Dictionary<string, Stack<GameObject>>();
	private readonly HashSet<GameObject> m_Owned = new HashSet<GameObject>();

	/// <summary>
	/// Fills each pool up to its count of ready objects.
	/// </summary>
	public void InitPool() {
		foreach (PoolItem item in m_Pools) {
			if (item.m_Prefab == null) {
				continue;
			}
			Stack<GameObject> free = GetFree(item.m_Prefab.name);
			while (free.Count < item.m_Count) {
				free.Push(CreateInstance(item.m_Prefab));
			}
		}
	}

	public GameObject GetObject(GameObject aPrefab) {
		Stack<GameObject> free = GetFree(aPrefab.name);
		GameObject go = null;
		while (go == null && free.Count > 0) {
			go = free.Pop();
		}
		if (go == null) {
			go = CreateInstance(aPrefab);
		}
		go.SetActive(true);
		return go;
	}

	public GameObject GetObject(string aPrefabName) {
		PoolItem item = m_Pools.Find(p => p.m_Prefab != null && p.m_Prefab.name == aPrefabName);
		if (item == null) {
			throw new ArgumentException("PoolCreator::GetObject " + name + " has no prefab " + aPrefabName);
		}
		return GetObject(item.m_Prefab);
	}

	public void ReturnObject(GameObject aObject) {
		if (aObject == null) {
			throw new ArgumentNullException("aObject", "PoolCreator::ReturnObject " + name + " got no object");
		}
		aObject.SetActive(false);
		aObject.transform.SetParent(transform);
		m_Owned.Add(aObject);
		Stack<GameObject> free = GetFree(aObject.name);
		if (!free.Contains(aObject)) {
			free.Push(aObject);
		}
	}

	public void ClearPools() {
		foreach (GameObject go in m_Owned) {
			if (go != null) {
				Destroy(go);
			}
		}
		m_Owned.Clear();
		m_Free.Clear();
	}

	private GameObject CreateInstance(GameObject aPrefab) {
		GameObject go = Instantiate(aPrefab, transform);
		go.name = aPrefab.name;
		go.SetActive(false);
		m_Owned.Add(go);
		return go;
	}

	private Stack<GameObject> GetFree(string aName) {
		Stack<GameObject> free;
		if (!m_Free.TryGetValue(aName, out free)) {
			free = new Stack<GameObject>();
			m_Free[aName] = free;
		}
		return free;
	}
}
