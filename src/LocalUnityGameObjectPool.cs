using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pool of a scene: registered prefabs are instantiated as LocalMonoPooled objects,
/// which go back to the pool (inactive) when released, and are handed out again before a new one is made.
/// </summary>
public class LocalUnityGameObjectPool : MonoBehaviour {

	List<GameObject> prefabs = new List<GameObject>();
	List<Stack<LocalMonoPooled>> freeObjects = new List<Stack<LocalMonoPooled>>();

	/// <returns>the id to pass to InstantiatePooledGameObject</returns>
	public int RegisterPrefav(GameObject prefab) {
		prefabs.Add(prefab);
		freeObjects.Add(new Stack<LocalMonoPooled>());
		return prefabs.Count - 1;
	}

	public int RegisterPrefavFromResources(string path) {
		var prefab = Resources.Load(path) as GameObject;
		if (prefab == null) {
			Debug.LogError("prefab not found in Resources: " + path);
		}
		return RegisterPrefav(prefab);
	}

	public T InstantiatePooledGameObject<T>(int idx, Action<T> act)
		where T : LocalMonoPooled
	{
		var free = freeObjects[idx];
		while (free.Count > 0) {
			var pooled = free.Pop();
			if (pooled == null) {
				continue; // destroyed while it was waiting in the pool
			}
			var comp = pooled.GetComponent<T>();
			if (comp == null) {
				continue;
			}
			comp.MarkAsPooled = false;
			comp.OnPreRestart();
			comp.gameObject.SetActive(true);
			act(comp);
			comp.OnPostRestart();
			return comp;
		}

		var g = (GameObject)Instantiate(prefabs[idx], transform);
		var created = g.GetComponent<T>();
		if (created == null) {
			Debug.LogError("pooled prefab has no " + typeof(T).Name + ": " + g.name);
			return null;
		}
		created.SetPoolData(idx, this);
		act(created);
		return created;
	}

	/// <summary>
	/// takes back an object made by this pool.
	/// </summary>
	/// <returns>false when it was in the pool already</returns>
	public bool PoolGameObject(int idx, LocalMonoPooled obj) {
		if (obj == null || obj.MarkAsPooled) {
			return false;
		}
		obj.MarkAsPooled = true;
		obj.gameObject.SetActive(false);
		freeObjects[idx].Push(obj);
		return true;
	}
}
