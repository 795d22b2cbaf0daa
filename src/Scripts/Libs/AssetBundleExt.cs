/*
 * Extension methods that load the asset at the first name GetAllAssetNames returns, typed as text,
 * texture, SOTable or any given Object type.
 */
using UnityEngine;

/// <summary>
/// AssetBundleの拡張メソッドをここに入れよう。
/// </summary>
public static class AssetBundleExt {
  /// <summary>
  /// 一番最初に通ったアセットをTextAssetと仮定し、テキストとして読み込む。
  /// 
  /// テキストがなければ空文字列を返す。
  /// </summary>
  public static string GetFirstAssetAsString(this AssetBundle ab) {
    var found = ab.GetFirstAsset<TextAsset>();
    if (found == null) {
      return string.Empty;
    }

    return found.text;
  }

  /// <summary>
  /// 一番最初に通ったアセットをTextureと仮定し、テクスチャとして読み込む。
  /// 
  /// テクスチャがなければnullを返す。
  /// </summary>
  public static Texture GetFirstAssetAsTexture(this AssetBundle ab) {
    var found = ab.GetFirstAsset<Texture>();
    if (found == null) {
      return null;
    }

    return found;
  }

  /// <summary>
  /// 一番最初に通ったアセットをSOTableと仮定し、テーブルとして読み込む。
  /// 
  /// テーブルがなければnullを返す。
  /// </summary>
  public static SOTable GetFirstAssetAsSOTable(this AssetBundle ab) {
    return ab.GetFirstAsset<SOTable>();
  }

  /// <summary>
  /// 一番最初に通ったアセットを指定した型として読み込む。
  /// 
  /// アセットがなければnullを返す。
  /// </summary>
  public static T GetFirstAsset<T>(this AssetBundle ab) where T : UnityEngine.Object {
    // Only the first name is tried, so the result is null if that asset is not of type T, even
    // when a later asset would match; an empty bundle also yields null.
    var names = ab.GetAllAssetNames();
    foreach (string name in names) {
      return ab.LoadAsset<T>(name);
    }

    return null;
  }
}
