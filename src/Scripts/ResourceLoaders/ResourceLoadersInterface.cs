/*
 * Abstract base for loader lists: subclasses decide how AddLoader and AddLoaderForWeb create and
 * start loaders. The shared IsAllDone and UnloadAll walk every loader in the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class ResourceLoadersInterface :
	List<ResourceLoaderBase>
{
	public abstract ResourceLoader<U> AddLoader<U>(
		MonoBehaviour forCoroutine,
		string pathStr,
		bool isInner,
		Action<U> onFinish,
		Action onError) where U:class;

	/// <summary>
	/// BasicResourcesLoaders returns null from this, while NotifyResourceLoaders registers a web
	/// entry.
	/// </summary>
	[Obsolete("use with NotifyLoaders")]
	public abstract ResourceLoader<U> AddLoaderForWeb<U>(
		string url)
		where U : class;		

	public virtual bool IsAllDone()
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
