using System;
using UnityEngine;

/// <summary>
/// ABLoaderの読み込み結果1つ。ダウンロードしたWWW（とそのアセットバンドル）を持つ。
///
/// Master（読み込んだABLoader）があれば、参照カウントはそのRefCountで数える。
/// AddRefしたもの（Used）だけが、カウント0でABLoader.ReleaseByRefCountの解放対象になる。
/// キャッシュ用の読み込み（ABLoader.StartCaching）ではMasterはない。
/// </summary>
public class ABResult {
  public ABLocalURL Url;
  public ABLoader Master;
  public WWW www;
  public bool IsError;
  /// 誰かが参照を取ったか
  public bool Used;

  // Masterがないときの参照カウント
  private int ownCount;

  public WWW GetWWW() {
    return www;
  }

  public bool IsWWWNull {
    get { return www == null; }
  }

  /// <summary>
  /// 参照を1つ取る。増やした後の数を返す。
  /// </summary>
  public int AddRef() {
    Used = true;
    if (Master == null) {
      return ++ownCount;
    }
    return Master.RefCount.AddRef(Url);
  }

  /// <summary>
  /// 参照を1つ返す。減らした後の数を返す。
  /// </summary>
  public int RelRef() {
    if (Master == null) {
      if (ownCount > 0) ownCount--;
      return ownCount;
    }
    return Master.RefCount.RelRef(Url);
  }

  /// <summary>
  /// アセットバンドルの最初のアセットをテクスチャとして得る。なければnull。
  /// </summary>
  public Texture GetAssetTexture() {
    if (www == null) return null;
    var ab = www.assetBundle;
    if (ab == null) return null;
    return ab.GetFirstAssetAsTexture();
  }

  /// <summary>
  /// キャッシュ用に落としただけの結果を捨てる。
  /// 途中で中身を読んでいたら（OnEachDownloadFinishedBeforeErase）アセットバンドルも解放する。
  /// </summary>
  public void ReleaseForCaching() {
    if (www == null) return;
    try {
      var ab = www.assetBundle;
      if (ab != null) ab.Unload(false);
    } catch (Exception) {

    }
    www.Dispose();
    www = null;
  }
}
