/*
 * Starts each load as soon as it is added and keeps the loader for polling and bulk unloading.
 * Callers pass a MonoBehaviour to host the coroutines for file and web loads. IsAllDone is true
 * once every loader has set IsDone, including failed ones, and is also true for an empty list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResourceLoaders :
	List<ResourceLoaderBase>
{
	public ResourceLoaders():base()
	{}

	public ResourceLoader<U> AddLoader<U>(
		MonoBehaviour forCoroutine,
		string pathStr,
		bool isInner,
		Action<U> onFinish,
		Action onError) where U:class
	{
		var loader = new ResourceLoader<U>();
		if(isInner)
		{
			loader.StartLoadingForInnerResources(
				pathStr,
				(arg) => {
					// The loader's stored Resource is passed on; it holds the same value as arg at
					// this point.
					onFinish(loader.Resource);
				},
				onError);
		}
		else 
		{
			loader.StartLoadingFromOuter(
				forCoroutine,
				pathStr,
				(arg)=>{
					onFinish(loader.Resource);
				},
				onError);
		}
		// The add comes after the start, so an inner load's callbacks have already run before the
		// loader is in the list.
		this.Add(loader);

		return loader;
	}

	public ResourceLoader<U> AddWebLoader<U>(
		MonoBehaviour forCoroutine,
		string url,
		Action<U> onFinish,
		Action onError) where U : class
	{
		var loader = new ResourceLoader<U>();
		loader.StartLoadingFromWeb(
			forCoroutine,
			url,
			(arg)=>{
				onFinish(loader.Resource);
			},
			onError);
		this.Add(loader);

		return loader;
	}

	public bool IsAllDone()
	{
		foreach( ResourceLoaderBase loader in this){
			if(!loader.IsDone){
				return false;
			}
		}
		return true;
	}

	public virtual void UnloadAll()
	{
		foreach(var loader in this )
		{
			loader.UnLoadAsset();
		}
	}
}
