/*
 * Keeps a registry of prefab managers keyed by name. Each manager registers itself on Awake, and
 * the manager registered last also becomes the default that DefaultInstantiate uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalPrefabManager : LocalMono {

	static LocalPrefabManager instance;
	
	static Dictionary<String, LocalPrefabManager> masters = new  Dictionary<string, LocalPrefabManager>();

	public  string ManagerName;
	public UnityEngine.Object[] Prefabs;

	public static void RegisterPrefabManager(string name, LocalPrefabManager manager)
	{
		// A repeated name replaces the earlier manager.
		masters[name] = manager;
		instance = manager;
	}

	public static UnityEngine.Object DefaultInstantiate(int no)
	{
		return instance.InstanciatePrefab (no);
	}

	public UnityEngine.Object InstanciatePrefab(int no)
	{
		// An index at or past the array end returns null instead of throwing.
		if (Prefabs.Length <= no)
			return null;
		
		return UnityEngine.Object.Instantiate (Prefabs [no]);
	}

	protected override void OnAwake ()
	{
		base.OnAwake ();

		RegisterPrefabManager (ManagerName, this);
	}
}
