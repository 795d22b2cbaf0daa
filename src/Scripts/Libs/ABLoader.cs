/*
 * Loads asset bundles through coroutines and keeps one result per ABLocalURL in cache, along with
 * a loading state and queued callbacks, so repeated requests for the same URL share a single
 * download. StartLoading records Loading, queues the callbacks and downloads through LocalCaching,
 * then stores the result and fires every queued callback; later requests are answered from cache
 * or queued until then. Successful loads start in RefCount at zero, and ReleaseByRefCount uses
 * that count to unload used bundles. StartCaching is a separate download path that only writes to
 * the local cache and keeps nothing in this loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ABLoader {
  /// <summary>
  /// Every finished load, failed ones included, stays here until UnloadEntry, the count-based
  /// release or ReleaseContents removes it.
  /// </summary>
  private Dictionary<ABLocalURL, ABResult> cache;
  /// <summary>
  /// Once a URL has any state here, StartLoading never downloads it again; the state decides
  /// whether callers are answered at once or queued.
  /// </summary>
  private Dictionary<ABLocalURL, ABLoadingState> states;
  private ABLoaderDelegates delegates;
  public ABRefCounter RefCount;

  public ABLoader() {
    this.cache = new Dictionary<ABLocalURL, ABResult>();
    this.states = new Dictionary<ABLocalURL, ABLoadingState>();
    this.delegates = new ABLoaderDelegates();
    RefCount = new ABRefCounter();
  }

  public void DecrRefCount(ABLocalURL lurl) {
    RefCount.RelRef(lurl);
  }

  /// <summary>
  /// Unloads only bundles that are cached, marked Used and at a count of exactly zero; unused
  /// bundles at zero stay loaded.
  /// </summary>
  public void ReleaseByRefCount() {
    List<ABLocalURL> reach_zero = new List<ABLocalURL>();
                        
    // 参照カウンタを確認し、0まで減っているものを調査
    foreach (KeyValuePair<ABLocalURL, int> entry in RefCount) {
      if (!cache.ContainsKey(entry.Key)) continue;
      
      if (!cache[entry.Key].Used) continue;
      
      if (entry.Value == 0) {
        unloadEntryByCount(entry.Key);
        reach_zero.Add(entry.Key);
      
      }
    }
    
    // Keys are removed after the loop so RefCount is not changed while it is being enumerated.
    reach_zero.ForEach(u => RefCount.Remove(u));
  }
  
  
  /// <summary>
  /// Errored results hold no bundle, so only successful ones are unloaded before the URL is dropped
  /// from all four tables.
  /// </summary>
  public void UnloadEntry(ABLocalURL abu) {
    RefCount.Remove(abu);
    states.Remove(abu);
    delegates.Remove(abu);
    if (cache.ContainsKey(abu)) {
      if (!cache[abu].IsError) cache[abu].GetWWW().assetBundle.Unload(true);
      cache.Remove(abu);
    }
  }

  /// <summary>
  /// Unlike UnloadEntry this leaves RefCount alone; ReleaseByRefCount removes those keys itself
  /// after its loop.
  /// </summary>
  private void unloadEntryByCount(ABLocalURL abu) {
    states.Remove(abu);
    delegates.Remove(abu);
    if (cache.ContainsKey(abu)) {
      cache[abu].GetWWW().assetBundle.Unload(true);
      cache.Remove(abu);
    }
  }
  
  public bool HasCache(ABLocalURL url) {
    return cache.ContainsKey(url);
  }
  
  public ABResult GetCache(ABLocalURL url) {
    if (!cache.ContainsKey(url))
      return null;
    
    return cache[url];
  }
  
  public string CacheInfo() {
    return string.Format("Cache Entries: {0}", cache.Count);
  }
  
  /// <summary>
  /// Callbacks may run before this returns, because the coroutine's first step runs at once and
  /// cached or unresolved URLs finish without yielding.
  /// </summary>
  public void StartLoading(
      MonoBehaviour m,
      ABLocalURL url,
      Action<ABResult> OnLoadSuccessed,
      Action<ABResult> OnLoadErrored) {

    m.StartCoroutine(startLoadingProc(url, OnLoadSuccessed, OnLoadErrored));
  }
  
  private IEnumerator startLoadingProc(
      ABLocalURL url,
      Action<ABResult> OnLoadSuccessed,
      Action<ABResult> OnLoadErrored) {
    
    ABResult res;
    // A known URL is answered from cache when Loaded or LoadedError, or its callbacks join the
    // queue while still Loading; no second download starts.
    if (states.ContainsKey(url)) {
      if (states[url] == ABLoadingState.Loaded) {
        res = cache[url];
        OnLoadSuccessed(res);

      } else if (states[url] == ABLoadingState.LoadedError) {
        res = cache[url];
        OnLoadErrored(res);
      
      } else if (states[url] == ABLoadingState.Loading) {
        delegates.AddActions(url, OnLoadSuccessed, OnLoadErrored);
      }
      
      yield break;
    }
    
    // The state is set before the first yield so that requests for the same URL during the
    // download are queued instead of started again.
    states[url] = ABLoadingState.Loading;
    
    // 成功、失敗を捕まえるデリゲートを追加
    delegates.AddActions(url, OnLoadSuccessed, OnLoadErrored);
    
    // リザルトを教えて、失敗ならさよなら
    res = new ABResult();
    
    // An unresolved URL is cached as an error, so every later request fails at once until the
    // entry is unloaded or released.
    if (!url.IsResolved) {
      res.Url = url;
      res.IsError = true;
      cache[url] = res;
      states[url] = ABLoadingState.LoadedError;
      delegates.CallFailed(url, res);
      yield break;
    } else {
      // 今、読む
      WWW w = LocalCaching.LoadFromCacheOrDownload(
          url.BaseURL,
          url.FullURL,
          url.Version
      );
      res.Url = url;
      res.Used = false;
      res.Master = this;
      res.www = w;
      
      yield return w;
      
      // ダウンロードできたなら
      while (!w.isDone) {
        yield return w;
      }
      
      if (!string.IsNullOrEmpty(w.error)) {
        res.IsError = true;
        cache[url] = res;
        states[url] = ABLoadingState.LoadedError;
        delegates.CallFailed(url, res);
      
        yield break;
      } else {
        // そのうち、出るデータならば書き込む
        if (!w.url.StartsWith("file://")) {
          LocalCaching.WriteAssetToCacheDir(
            url.BaseURL,
            url.FullURL,
            url.Version,
            w.bytes);
        }
        
        // 成功
        res.IsError = false;
        // A fresh load starts at a count of zero, so ReleaseByRefCount can unload it once it is
        // marked Used.
        RefCount[url] = 0;
        cache[url] = res;
        states[url] = ABLoadingState.Loaded;
        delegates.CallSuccess(url, res);
        yield break;
      }
    }
  }
  
  /// <summary>
  /// RefCount is left as it is, and exceptions from unloading are swallowed so that one failing
  /// bundle does not stop the rest from being released.
  /// </summary>
  public void ReleaseContents() {
    states.Clear();
    delegates.Clear();
    foreach (ABResult r in cache.Values) {
      if (r.IsError) continue;
      // Debug.AssetBundle無効
      try {
        r.GetWWW().assetBundle.Unload(true);
      } catch (Exception) {

      }
    }
    
    cache.Clear();
  }
  
  public void StartCaching(
      MonoBehaviour m,
      ABLocalURL url,
      Action<ABResult> OnLoadSuccessed,
      Action<ABResult> OnLoadErrored) {

    m.StartCoroutine(StartCachingProc(url, OnLoadSuccessed, OnLoadErrored));
  }  

  /// <summary>
  /// Unlike startLoadingProc, this never touches cache, states, delegates or RefCount, and the
  /// result has no Master.
  /// </summary>
  private IEnumerator StartCachingProc(
      ABLocalURL url,
      Action<ABResult> OnLoadSuccessed,
      Action<ABResult> OnLoadErrored) {
    
    // 今、読む
    WWW w = LocalCaching.LoadFromCacheOrDownload(
        url.BaseURL,
        url.FullURL,
        url.Version
    );

    ABResult res = new ABResult();
    res.Url = url;
    res.Master = null;
    res.www = w;

    yield return null;
    
    // ダウンロードできたなら
    TimeoutTimer timer = new TimeoutTimer(w);
    // Polls once a frame and fails early on an error or when the timer reports a timeout.
    while (!w.isDone) {
      if (!string.IsNullOrEmpty(w.error)) {
        OnLoadErrored(res);
        yield break;
      }
      if (timer.IsTimeout) {
        OnLoadErrored(res);
        yield break;
      }
      
      yield return null;
    }
    
    if (!string.IsNullOrEmpty(w.error)) {
      OnLoadErrored(res);
      yield break;
    } else {
      // そのうち、出るデータならば書き込む
      if (!w.url.StartsWith("file://")) {
        LocalCaching.WriteAssetToCacheDir(
          url.BaseURL,
          url.FullURL,
          url.Version,
          w.bytes);
      }

      // 成功
      OnLoadSuccessed(res);
      yield break;
    }
  }
}
