/// <summary>
/// ABLoaderが持つ、アセットバンドル1つごとの読み込み状態。
/// </summary>
public enum ABLoadingState {
  /// 読み込み中（後から来た要求はデリゲートに積まれる）
  Loading,
  /// 読み込み完了
  Loaded,
  /// 読み込み失敗（未解決のURLやダウンロードエラー）
  LoadedError,
}
