/*
 * Splits registering loads from starting them. AddLoader and AddLoaderForWeb only record an entry
 * keyed by path and raise a shared count; StartLoading<U> later launches every unfinished entry of
 * type U. Each entry's finish or error callback lowers the count and fires OnAllFinished when it
 * reaches zero, and errors also fire OnAnyErrored. Because the cache keys entries by path,
 * repeated adds return the same loader, GetLoadedResource reads results back by path and Unload
 * drops one path.
 */
using UnityEngine;
using System;
using System.Collections;

public class NotifyResourceLoaders :
	BasicResourcesLoaders
{

	/// <summary>
	/// Entries whose callbacks have not yet run, across all types; raised by each add and lowered
	/// by each finish or error.
	/// </summary>
	private int loaderCount;
	/// <summary>
	/// Maps a path or URL to its EntryData&lt;U&gt;. Entries of different U share this table, so a
	/// path must always be used with the type it was added with, or the casts below throw.
	/// </summary>
	private Hashtable cache;

	/// <summary>
	/// Holds everything needed to start one load later, so registration and launching can happen at
	/// different times.
	/// </summary>
	private class EntryData<U> where U:class
	{
		/// <summary>
		/// Set after the callback runs, so a second StartLoading&lt;U&gt; skips entries already
		/// finished, whether they succeeded or failed.
		/// </summary>
		public bool IsLoadingFinished;
		public bool FromWeb;
		public string PathStr;
		public bool IsInner;
		public Action<U> OnFinish;
		public Action OnError;
		public ResourceLoader<U> Loader;

		public EntryData()
		{
			IsLoadingFinished = false;
			FromWeb = false;
			OnFinish = (obj)=>{};
			OnError = ()=>{};
		}

		public void StartLoading(MonoBehaviour forCoroutine)
		{
			// FromWeb is checked first, so web entries go to StartLoadingFromWeb whatever IsInner
			// holds.
			if(FromWeb)
			{
				Loader.StartLoadingFromWeb(
					forCoroutine,
					PathStr,
					(arg)=>{
						OnFinish(Loader.Resource);
						IsLoadingFinished = true;
					},
					()=>{
						OnError();
						IsLoadingFinished = true;
					} );
			}else if(IsInner)
			{
				// Resources.Load completes synchronously, so OnFinish or OnError, and possibly
				// OnAllFinished, run inside this call before the caller's loop moves on.
				Loader.StartLoadingForInnerResources(
					PathStr,
					(arg)=>{
						OnFinish(Loader.Resource);
						IsLoadingFinished = true;
					},
					()=>{
						OnError();
						IsLoadingFinished = true;
					});
			}
			else
			{
				Loader.StartLoadingFromOuter(
					forCoroutine,
					PathStr,
					(arg)=>{
						OnFinish(Loader.Resource);
						IsLoadingFinished = true;
					},
					()=>{
						OnError();
						IsLoadingFinished = true;
					});
			}
		}
	}

	public Action OnAllFinished = ()=>{};
	public Action OnAnyErrored = ()=>{};

	public NotifyResourceLoaders()
	{
		cache = new Hashtable();
		loaderCount = 0;
	}

	/// <summary>
	/// If no entry of type U needed starting, OnAllFinished fires at once; otherwise it waits for
	/// the count to reach zero. For example, with two inner textures and one outer bundle
	/// registered the count is 3. StartLoading&lt;Texture&gt; finishes the two inner loads
	/// synchronously, leaving 1, so nothing fires until the bundle's coroutine ends.
	/// </summary>
	public void StartLoading<U>(MonoBehaviour m) where U:class
	{
		var pending = false;
		foreach(string path in cache.Keys)
		{
			// Entries of another type fail the as-cast and are skipped, so each type needs its own
			// StartLoading call.
			var d = cache[path] as EntryData<U>;
			if(d == null)
			{
				continue;
			}
			if(d.IsLoadingFinished)
			{
				continue;
			}
			d.StartLoading(m);
			pending = true;
		}

		if(!pending)
		{
			OnAllFinished();
		}
	}

	/// <summary>
	/// Gives null for an unknown path or a failed load. A path that is registered but not yet
	/// finished returns the loader's Resource, which is still null then.
	/// </summary>
	public U GetLoadedResource<U>(string pathStr) where U:class
	{
		if(!cache.Contains(pathStr))
		{
			return null;
		}

		var loader = ((EntryData<U>)cache[pathStr]).Loader;
		if( loader.HasError ){
			return null;
		}
		else{
			return loader.Resource;
		}
		
	}

	public override ResourceLoader<U> AddLoader<U>(
		MonoBehaviour forCoroutine,
		string pathStr,
		bool isInner,
		Action<U> onFinish,
		Action onError){
		
		// A repeated path returns the existing loader and ignores the new callbacks, so only the
		// first caller's onFinish and onError are used.
		if(cache.Contains(pathStr))
		{
			return ((EntryData<U>)cache[pathStr]).Loader;
		}
		var loader = new ResourceLoader<U>();
		EntryData<U> e = new EntryData<U>();
		e.PathStr = pathStr;
		e.IsInner = isInner;
		e.FromWeb = false;
		e.OnFinish = (arg)=>{
			loaderCount --;
			if(onFinish != null)
			{
				onFinish(arg);
			}
			// The zero check comes after the caller's onFinish, so a loader added from inside that
			// callback raises the count and defers OnAllFinished.
			if(loaderCount == 0){
				OnAllFinished();
			}
		};
		e.OnError = ()=>{
			loaderCount --;
			if(onError != null)
			{
				onError();
			}
			// OnAnyErrored fires once per failed entry, then the same zero check as on success
			// runs, so a batch with failures still ends with OnAllFinished.
			OnAnyErrored();
			if(loaderCount == 0){
				OnAllFinished();
			}				
		};


		e.Loader=loader;
		cache[pathStr] = e;
		// Nothing is started here; the entry waits for StartLoading<U>.
		loaderCount ++;
		this.Add(loader);

		return loader;
	}

	/// <summary>
	/// Same registration as AddLoader, but with no caller callbacks; the result is read through
	/// GetLoadedResource or the returned loader.
	/// </summary>
	public override ResourceLoader<U> AddLoaderForWeb<U>(
		string url)
	{
		if(cache.Contains(url))
		{
			return ((EntryData<U>)cache[url]).Loader;
		}
		var loader = new ResourceLoader<U>();
		EntryData<U> e = new EntryData<U>();
		e.PathStr = url;
		e.IsInner = false;
		e.FromWeb = true;
		e.OnFinish = (arg)=>{
			loaderCount --;
			if(loaderCount == 0){
				OnAllFinished();
			}
		};
		e.OnError = ()=>{
			loaderCount --;
			OnAnyErrored();
			if(loaderCount == 0){
				OnAllFinished();
			}				
		};


		e.Loader=loader;
		cache[url] = e;
		loaderCount ++;
		this.Add(loader);

		return loader;
	}
	public void Unload<U>(string strPath) where U:class
	{
		if(!cache.Contains(strPath))
			return;

		var e = cache[strPath] as EntryData<U>;
		// Removes the entry from both the cache and the list before unloading, so a later add of
		// this path creates a fresh loader.
		cache.Remove(strPath);
		this.Remove(e.Loader);
		e.Loader.UnLoadAsset();
	}

	public override void UnloadAll()
	{
		// Unloads every loader in the list, then forgets all cached entries; the loaders
		// themselves stay in the list.
		base.UnloadAll();
		cache.Clear();
		cache = new Hashtable();
	}
}
