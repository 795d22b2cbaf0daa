using System;
using System.Collections.Generic;

/// <summary>
/// 読み込み中のアセットバンドルごとに、成功・失敗を待っているデリゲートを溜めておく。
/// 読み込みが終わったら溜まっていたものを全部呼んで空にする。
/// </summary>
public class ABLoaderDelegates {
  private Dictionary<ABLocalURL, List<Action<ABResult>>> onSuccess;
  private Dictionary<ABLocalURL, List<Action<ABResult>>> onFailed;

  public ABLoaderDelegates() {
    onSuccess = new Dictionary<ABLocalURL, List<Action<ABResult>>>();
    onFailed = new Dictionary<ABLocalURL, List<Action<ABResult>>>();
  }

  public void AddActions(ABLocalURL url, Action<ABResult> success, Action<ABResult> failed) {
    if (success != null) listOf(onSuccess, url).Add(success);
    if (failed != null) listOf(onFailed, url).Add(failed);
  }

  public void CallSuccess(ABLocalURL url, ABResult res) {
    var list = take(onSuccess, url);
    onFailed.Remove(url);
    list.ForEach(a => a(res));
  }

  public void CallFailed(ABLocalURL url, ABResult res) {
    var list = take(onFailed, url);
    onSuccess.Remove(url);
    list.ForEach(a => a(res));
  }

  public void Remove(ABLocalURL url) {
    onSuccess.Remove(url);
    onFailed.Remove(url);
  }

  public void Clear() {
    onSuccess.Clear();
    onFailed.Clear();
  }

  private static List<Action<ABResult>> listOf(Dictionary<ABLocalURL, List<Action<ABResult>>> d, ABLocalURL url) {
    List<Action<ABResult>> list;
    if (!d.TryGetValue(url, out list)) {
      list = new List<Action<ABResult>>();
      d[url] = list;
    }
    return list;
  }

  // 呼ぶ前に取り外す（呼ばれた側が同じURLをまた要求しても混ざらないように）
  private static List<Action<ABResult>> take(Dictionary<ABLocalURL, List<Action<ABResult>>> d, ABLocalURL url) {
    List<Action<ABResult>> list;
    if (!d.TryGetValue(url, out list)) return new List<Action<ABResult>>();
    d.Remove(url);
    return list;
  }
}
