/// <summary>
/// マスターリストの相対パス（OriginalRelPath）1つに対応するアセットバンドルのURL。
///
/// MasterListManager.GetABUrlが相対パスごとに1つだけ作る（同じパスなら同じインスタンス）。
/// マスターリストにあるものは解決済み（IsResolved）で、URLとバージョンを持つ。
/// マスターリストの読み込み前に作られたものや、リストにないものは未解決のままで、
/// ABLoaderではエラー扱いになる。
///
/// FullURLは必ずBaseURLで始まり、その残り（アプリ内の相対URL）が
/// LocalCachingのキャッシュファイルのパスとバージョン記録のキーになる。
/// </summary>
public class ABLocalURL {
  /// マスターリスト上の相対パス（例: assets/exportitemroot/tables/equip_master.txt.mobile）
  public string OriginalRelPath { get; private set; }
  /// ダウンロード元のベースURL（末尾は/）
  public string BaseURL { get; private set; }
  /// ダウンロード元のURL（BaseURL + アプリ内相対URL）
  public string FullURL { get; private set; }
  /// マスターリストのバージョン。未解決なら-1
  public int Version { get; private set; }
  /// マスターリストで解決できたか
  public bool IsResolved { get; private set; }
  /// キャッシュになく、ネットワークから落とすことになるか（LocalCaching.CheckDownloadCountが立てる）
  public bool WillDownloadFromNetwork;

  public ABLocalURL(string relPath, string baseUrl) {
    OriginalRelPath = relPath;
    SetUnresolved(baseUrl);
  }

  /// <summary>
  /// マスターリストの内容で解決する。
  /// </summary>
  public void SetResolved(string baseUrl, string fullUrl, int version) {
    BaseURL = baseUrl;
    FullURL = fullUrl;
    Version = version;
    IsResolved = true;
  }

  /// <summary>
  /// 未解決に戻す。URLはベースURL＋相対パスの仮のもの。
  /// </summary>
  public void SetUnresolved(string baseUrl) {
    BaseURL = baseUrl;
    FullURL = baseUrl + OriginalRelPath;
    Version = -1;
    IsResolved = false;
  }

  public override string ToString() {
    return string.Format("{0} ({1} v{2}{3})", OriginalRelPath, FullURL, Version, IsResolved ? "" : ", unresolved");
  }
}
