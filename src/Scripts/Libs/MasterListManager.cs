using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

/// <summary>
/// アセットバンドルのマスターリストを管理する。
///
/// マスターリストはダウンロードサーバーのJSON（MasterListURL）で、
/// アセットバンドルの相対パスごとに、そのURLとバージョンを持つ:
///
///   {
///     "assets/exportitemroot/tables/equip_master.txt.mobile":
///         { "url": "assets/exportitemroot/tables/equip_master.txt.mobile", "version": 3 },
///     "assets/exportitemroot/sound/bgm/bgm01.wav.mobile":
///         { "url": "assets/exportitemroot/sound/bgm/bgm01.wav.mobile", "version": 1 }
///   }
///
/// - "url" はマスターリストと同じフォルダ（BaseURL）からの相対URL。省略したら相対パスそのもの。
///   "http://" や "https://" で始まるなら絶対URL（そのときのBaseURLはそのホストの "/"）。
///   ゲームはダウンロードしたWWWのurlに相対パスが含まれるかで中身を見分けるので、
///   URLには相対パスをそのまま含めること。
/// - "version" は整数（文字列の数字も可）。端末のキャッシュ（LocalCaching）の版と違えば落とし直す。
///
/// アセットバンドル1つは、そのアセット（テーブルならTextAssetかSOTable、画像ならTexture、音ならAudioClip）を
/// 1つ持ち、アセット名は相対パスから ".mobile" を除いたもの（例: assets/exportitemroot/tables/equip_master.txt）。
/// </summary>
public class MasterListManager {
  /// マスターリストのURL（このフォルダがアセットバンドルのベースURLになる）
  public static string MasterListURL = "https://download.example/bc/android/assetbundles/masterlist.json";

  private class Entry {
    public string FullURL;
    public string BaseURL;
    public int Version;
  }

  // 相対パス -> マスターリストの内容
  private Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
  // 相対パス -> 作ったURL（同じパスには同じインスタンスを返す）
  private Dictionary<string, ABLocalURL> urls = new Dictionary<string, ABLocalURL>();

  private bool isLoading;
  private MonoBehaviour loadingHost;
  private List<Action> waitingLoaded = new List<Action>();
  private List<Action> waitingFailed = new List<Action>();

  /// マスターリストを読み込めたか
  public bool IsLoaded { get; private set; }

  /// 読み込んだマスターリストの項目数
  public int Count {
    get { return entries.Count; }
  }

  /// マスターリストのあるフォルダ（相対URLの基準）
  public static string ListBaseURL {
    get { return MasterListURL.Substring(0, MasterListURL.LastIndexOf('/') + 1); }
  }

  /// <summary>
  /// サーバーからマスターリストを読み込み直す。
  /// 読み込み中にまた呼ばれたら、今の読み込みが終わったときに一緒に呼ぶ。
  /// </summary>
  public void StartLoadMaster(MonoBehaviour m, Action onLoaded, Action onFailed) {
    if (isLoading && loadingHost != null) {
      waitingLoaded.Add(onLoaded);
      waitingFailed.Add(onFailed);
      return;
    }

    // 前の読み込み元が消えていたら、そちらの待ちは捨てて読み直す
    waitingLoaded.Clear();
    waitingFailed.Clear();
    waitingLoaded.Add(onLoaded);
    waitingFailed.Add(onFailed);
    isLoading = true;
    loadingHost = m;
    m.StartCoroutine(loadProc());
  }

  /// <summary>
  /// まだ読み込めていなければマスターリストを読み込む。読み込み済みならすぐonLoadedを呼ぶ。
  /// </summary>
  public void StartLoadMasterIfNotLoaded(MonoBehaviour m, Action onLoaded, Action onFailed) {
    if (IsLoaded && !isLoading) {
      onLoaded();
      return;
    }

    StartLoadMaster(m, onLoaded, onFailed);
  }

  private IEnumerator loadProc() {
    WWW w = new WWW(MasterListURL);
    TimeoutTimer timer = new TimeoutTimer(w);

    while (!w.isDone) {
      if (!string.IsNullOrEmpty(w.error) || timer.IsTimeout) {
        break;
      }
      yield return null;
    }

    bool ok = w.isDone && string.IsNullOrEmpty(w.error);
    if (ok) {
      try {
        Parse(w.text);
      } catch (Exception e) {
        Debug.LogErrorFormat("MasterList parse error: {0}", e.Message);
        ok = false;
      }
    } else {
      Debug.LogErrorFormat("MasterList download error: {0} {1}", MasterListURL, w.error);
    }
    w.Dispose();

    isLoading = false;
    loadingHost = null;
    var calls = ok ? waitingLoaded.ToList() : waitingFailed.ToList();
    waitingLoaded.Clear();
    waitingFailed.Clear();
    foreach (var a in calls) {
      if (a != null) a();
    }
  }

  /// <summary>
  /// マスターリストのJSONを読み、これまでに作ったURLも解決し直す。
  /// 形式が違えば例外を投げ、前の内容を残す。
  /// </summary>
  public void Parse(string json) {
    JsonData root = JsonMapper.ToObject(json);
    if (!root.IsObject) {
      throw new FormatException("master list is not a JSON object");
    }

    string listBase = ListBaseURL;
    var next = new Dictionary<string, Entry>();
    foreach (string relPath in root.Keys) {
      JsonData item = root[relPath];
      if (!item.IsObject) {
        throw new FormatException("master list entry is not an object: " + relPath);
      }

      string url = item.Keys.Contains("url") ? item["url"].ToString() : relPath;
      if (!item.Keys.Contains("version")) {
        throw new FormatException("master list entry has no version: " + relPath);
      }
      int version = int.Parse(item["version"].ToString());

      var e = new Entry();
      e.Version = version;
      if (url.StartsWith("http://") || url.StartsWith("https://")) {
        int hostEnd = url.IndexOf('/', url.IndexOf("://") + 3);
        if (hostEnd < 0) {
          throw new FormatException("master list url has no path: " + url);
        }
        e.BaseURL = url.Substring(0, hostEnd + 1);
        e.FullURL = url;
      } else {
        e.BaseURL = listBase;
        e.FullURL = listBase + url.TrimStart('/');
      }
      next[relPath] = e;
    }

    entries = next;
    IsLoaded = true;

    foreach (var u in urls.Values) {
      resolveOne(u);
    }
  }

  /// <summary>
  /// 相対パスのURLを得る。マスターリストになければ未解決のURL（読み込むとエラーになる）。
  /// 相対パスが空ならnull。
  /// </summary>
  public ABLocalURL GetABUrl(string relPath) {
    if (string.IsNullOrEmpty(relPath)) return null;

    ABLocalURL u;
    if (!urls.TryGetValue(relPath, out u)) {
      u = new ABLocalURL(relPath, ListBaseURL);
      urls[relPath] = u;
    }
    resolveOne(u);
    return u;
  }

  /// <summary>
  /// マスターリストの中で、相対パスが指定の文字列で始まるもののURLをすべて得る（相対パス順）。
  /// </summary>
  public List<ABLocalURL> GetABUrlForPattern(string pattern) {
    var ret = new List<ABLocalURL>();
    var keys = entries.Keys.Where(k => k.StartsWith(pattern, StringComparison.Ordinal)).ToList();
    keys.Sort(string.CompareOrdinal);
    foreach (var k in keys) {
      ret.Add(GetABUrl(k));
    }
    return ret;
  }

  /// <summary>
  /// 予約されたURL（マスターリストの読み込み前に作られたものもある）を今のマスターリストで解決し、
  /// ダウンロード用のリストにする。未解決のものも残す（ダウンロードでエラーになる）。
  /// </summary>
  public List<ABLocalURL> Resolve(Dictionary<ABLocalURL, bool> reserved) {
    var ret = new List<ABLocalURL>();
    if (reserved == null) return ret;

    foreach (var pair in reserved) {
      if (pair.Key == null || !pair.Value) continue;
      var u = GetABUrl(pair.Key.OriginalRelPath);
      if (ret.Contains(u)) continue;
      // 今回のダウンロード数はLocalCaching.CheckDownloadCountが数え直す
      u.WillDownloadFromNetwork = false;
      ret.Add(u);
    }
    return ret;
  }

  private void resolveOne(ABLocalURL u) {
    Entry e;
    if (entries.TryGetValue(u.OriginalRelPath, out e)) {
      u.SetResolved(e.BaseURL, e.FullURL, e.Version);
    } else {
      u.SetUnresolved(ListBaseURL);
    }
  }
}
