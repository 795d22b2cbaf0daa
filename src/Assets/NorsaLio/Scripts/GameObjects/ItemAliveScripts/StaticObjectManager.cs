/*
 * Registers six prefabs with a shared object pool on awake and stores the pool id returned for
 * each static object type. Create looks that id up and asks the pool for a pooled
 * StaticObjectScript, which it hands to the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StaticObjectManager : LocalMono {
	public LocalUnityGameObjectPool Pool;
	public GameObject[] Prefabs;

	private Dictionary<HSDStaticObjectType,int> innerIdToPrefabId;

	protected override void OnAwake ()
	{
		base.OnAwake ();

		innerIdToPrefabId = new Dictionary<HSDStaticObjectType, int> ();

		// Prefabs must hold at least six entries in this order, because the array index decides
		// which type each prefab serves.
		innerIdToPrefabId [HSDStaticObjectType.TaruS] = Pool.RegisterPrefav( Prefabs[0]);
		innerIdToPrefabId [HSDStaticObjectType.TaruL] = Pool.RegisterPrefav( Prefabs[1]);
		innerIdToPrefabId [HSDStaticObjectType.TaruP] = Pool.RegisterPrefav( Prefabs[2]);
		innerIdToPrefabId [HSDStaticObjectType.TaruF] = Pool.RegisterPrefav( Prefabs[3]);
		innerIdToPrefabId [HSDStaticObjectType.ObjSword] = Pool.RegisterPrefav( Prefabs[4]);
		innerIdToPrefabId [HSDStaticObjectType.ObjShield] = Pool.RegisterPrefav( Prefabs[5]);
	}

	public StaticObjectScript Create(HSDStaticObjectType taruS,Action<StaticObjectScript> onCreate) {
		return Pool.InstantiatePooledGameObject<StaticObjectScript> (innerIdToPrefabId [taruS], (s) => {
			onCreate(s);
		});
	}


}
