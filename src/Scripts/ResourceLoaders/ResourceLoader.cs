/*
 * Loads one asset of type T and records progress in the IsDone, IsLoading and HasError flags from
 * ResourceLoaderBase. Each Start method resets those flags and stores the path. It then either
 * loads synchronously from Resources or starts a coroutine on the given MonoBehaviour that waits
 * on a WWW request. When the request ends, the coroutine stores the resource and calls onFinish,
 * or calls onError if the request reports an error. UnLoadAsset later releases the asset bundle
 * the request holds.
 */
using UnityEngine;
using System;
using System.Collections;

public class ResourceLoader <T> : ResourceLoaderBase where T : class {

	/// <summary>
	/// Inner loads hold no WWW, so UnLoadAsset skips bundle release for them.
	/// </summary>
	private bool isInnerResource;
	private T resource;
	private WWW www;
	private string path;

	public WWW WWWProc{
		get{ return www; }
	}
	public T Resource{
		get{ return resource; }
	}
	
	public void StartLoadingForInnerResources(
		string pathStr,
		Action<T> onFinish,
		Action onError
	)
	{
		isInnerResource = true;
		IsDone = false;
		HasError = false;
		IsLoading = true;

		path = pathStr;
		resource = Resources.Load(path) as T;
		// A missing asset and an asset that is not a T both give null here and take the error
		// path.
		if (null == resource) {
			IsDone = true;
			HasError = true;
			IsLoading = false;
			if( onError != null) onError();
			return;
		}

		IsDone = true;
		IsLoading = false;

		// onFinish must be non-null here, whereas a null onError is tolerated.
		onFinish(resource);
	}
	
	public void StartLoadingFromOuter(
		MonoBehaviour forCoroutine,
		string pathStr,
		Action<T> onFinish,
		Action onError )
	{
		isInnerResource = false;
		IsDone = false;
		HasError = false;
		IsLoading = true;

		path = string.Format("file://{0}",pathStr);
		forCoroutine.StartCoroutine(procLoading(
			(arg)=>{
				onFinish(arg);
			},
			onError));
	}

	public void StartLoadingFromWeb(
		MonoBehaviour forCoroutine,
		string url,
		Action<T> onFinish,
		Action onError )
	{
		isInnerResource = false;
		IsDone = false;
		HasError = false;
		IsLoading = true;

		path = url;
		forCoroutine.StartCoroutine(procLoadingFromWeb(
			(arg)=>{
				onFinish(arg);
			},
			onError));
	}

	public void StartLoadingFromWebUsingCache(
		MonoBehaviour forCoroutine,
		string url,
		Action<T> onFinish,
		Action onError )
	{
		isInnerResource = false;
		IsDone = false;
		HasError = false;
		IsLoading = true;

		path = url;
		forCoroutine.StartCoroutine(procLoadingFromWebUsingCache(
			(arg)=>{
				onFinish(arg);
			},
			onError));
	}

	IEnumerator procLoading(Action<T> onFinish, Action onError ){
		
		www = new WWW(path);
		
		yield return www;
		
		// Yielding the WWW already waits for it; this loop also polls once per frame until isDone
		// is true.
		while (false == www.isDone)
			yield return null;
		
		if (string.IsNullOrEmpty(www.error) == false)
		{
			IsDone = true;
			HasError = true;
			IsLoading = false;

			if(onError != null) onError();
			
			yield break;
		}
		// Outer file loads are read as asset bundles; Resource is the bundle's mainAsset cast to
		// T, or null if it is another type.
		resource = www.assetBundle.mainAsset as T;
		
		IsDone = true;
		IsLoading = false;
		HasError = false;

		onFinish(resource);
		
		yield break;
	}

	IEnumerator procLoadingFromWeb(Action<T> onFinish, Action onError ){
		
		www = new WWW(path);
		
		yield return www;
		
		while (false == www.isDone)
			yield return null;
		
		if (string.IsNullOrEmpty(www.error) == false)
		{
			IsDone = true;
			HasError = true;
			IsLoading = false;

			if(onError != null) onError();
			
			yield break;
		}
		// Web loads store the WWW request itself, so Resource is non-null only when T is WWW or
		// one of its base types.
		resource = www as T;
		
		IsDone = true;
		IsLoading = false;
		HasError = false;

		onFinish(resource);
		
		yield break;
	}

	IEnumerator procLoadingFromWebUsingCache(Action<T> onFinish, Action onError ){
		const int cachedVersion = 0;

		
		// LoadFromCacheOrDownload reuses a bundle cached for this URL under version 0 instead of
		// downloading it again.
		www = WWW.LoadFromCacheOrDownload(path,cachedVersion);
		
		yield return www;
		
		while (false == www.isDone)
			yield return null;
		
		if (string.IsNullOrEmpty(www.error) == false)
		{
			IsDone = true;
			HasError = true;
			IsLoading = false;

			if(onError != null) onError();
			
			yield break;
		}
		resource = www.assetBundle.mainAsset as T;
		
		IsDone = true;
		IsLoading = false;
		HasError = false;

		onFinish(resource);
		
		yield break;
	}	
	
	/// <summary>
	/// Inner resources only clear IsLoading, and failed loads have nothing to release. Otherwise
	/// the request's bundle is unloaded together with its loaded objects, and the request is
	/// dropped.
	/// </summary>
	public override void UnLoadAsset(){
		if(isInnerResource)
		{
			IsLoading = false;
			return;
		}
		if(HasError)
		{
			return;
		}
		if(www != null )
		{
			// Reading assetBundle on a request that gave no bundle, such as a plain web load,
			// makes Unload throw; the catch lets UnloadAll go on to the next loader.
			try
			{
				if(string.IsNullOrEmpty(www.error) == true){
					www.assetBundle.Unload(true);
				}
			}catch(Exception)
			{
				//nop
			}
			www = null;
		}
		return;
	}
}
