/*
 * Downloads a list of asset bundles into the local cache through ABLoader.StartCaching, with at
 * most MaxWorker requests running at once. The coroutine starts requests in list order, waits
 * whenever the worker count is at the limit, and then waits until every started request has
 * succeeded. The first failure releases the loader, marks the run finished and calls onFailed,
 * after which the coroutine stops; OnDownloadFinished is called only when every request succeeds.
 * TotalFinished and OnDownloadAction report progress for bundles that come from the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// アセットバンドル・キャッシュのダウンロードを管理しましょう。
/// </summary>
public class AssetBundleCacheManager {
  public int TotalDownloads = 0;
  public int TotalFinished = 0;
  public bool DownloadFinished = false;
  public int MaxWorker = 5;
  
  public Action OnDownloadFinished = () => {};
  public Action<AssetBundleCacheManager> OnDownloadAction = (AssetBundleCacheManager e) => {};
  public Action<ABLocalURL, WWW> OnEachDownloadFinishedBeforeErase = (ABLocalURL e, WWW w) => {};
  
  /// <summary>
  /// Shared across calls; each success or failure callback decrements it.
  /// </summary>
  private int currentWorkder = 0;
  
  /// <summary>
  /// 指定したアセットバンドルを指定した順にダウンロードする。
  /// MaxWorkerでダウンロード数を制御する。
  /// </summary>
  public void DownloadForCache(
      MonoBehaviour m,
      List<ABLocalURL> list,
      ABLoader loader,
      Action onFailed) {
    
    DownloadFinished = false;
    m.StartCoroutine(procLoadingForCache(m, list, loader, onFailed));
  }
  
  /// <summary>
  /// Counts requests started minus requests that succeeded; failures never decrement it, so after a
  /// failure only forceBreakFlag ends the wait.
  /// </summary>
  private int dlAll;

  private void ResetDlAll() {
    dlAll = 0;
  }

  private void AddDlAll(string url) {
    dlAll++;
  }

  private void DecrDlAll(string url) {
    dlAll--;
  }
  
  private IEnumerator procLoadingForCache(
      MonoBehaviour m,
      List<ABLocalURL> list,
      ABLoader loader,
      Action onFailed) {
    
    Debug.Log(list.Count);
    
    // An empty list finishes at once without touching the loader.
    if (list.Count == 0) {
      DownloadFinished = true;
      OnDownloadFinished();
      yield break;
    }
    
    int downloadCount = LocalCaching.CheckDownloadCount(list);
    TotalDownloads = downloadCount;
    TotalFinished = 0;
    ResetDlAll();
    
    if (downloadCount > 0) {
      OnDownloadAction(this);
    }
    
    bool forceBreakFlag = false;
    
    foreach (ABLocalURL e in list) {
      while (currentWorkder >= MaxWorker) {
        if (forceBreakFlag) {
          yield break;
        }

        yield return null;
      }
      
      if (forceBreakFlag) {
        yield break;
      }
        
      Debug.Log(e.FullURL);
      var ent = e;
      // After a failure, late successes only free their worker slot and skip progress, counting
      // and release.
      Action<ABResult> c = www => {
        if (forceBreakFlag) {
          currentWorkder--;
          return;
        }
        
        var url = www.Url;
        
        OnEachDownloadFinishedBeforeErase(url, www.GetWWW());
        if (url.WillDownloadFromNetwork) {
          TotalFinished++;
          OnDownloadAction(this);
        }
        
        currentWorkder--;
        
        DecrDlAll(url.OriginalRelPath);
        
        www.ReleaseForCaching();
      };
      
      // Only the first failure releases the loader and calls onFailed; later failures just free
      // their slot.
      Action<ABResult> d = www => {
        currentWorkder--;
        if (forceBreakFlag) {
          return;
        }
        loader.ReleaseContents();
        DownloadFinished = true;
        forceBreakFlag = true;
        onFailed();
      };
      
      loader.StartCaching(m, ent, c, d);
      // Incrementing after StartCaching still keeps the count right, because that coroutine yields
      // once before it can call either callback.
      currentWorkder++;
      AddDlAll(e.OriginalRelPath);
    }
    
    while (dlAll > 0) {

      if (forceBreakFlag) {
        yield break;
      }

      yield return null;
    }
    
    if (forceBreakFlag) {
      yield break;
    }

    loader.ReleaseContents();
    DownloadFinished = true;
    OnDownloadFinished();
  }
}
