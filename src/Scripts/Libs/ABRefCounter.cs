using System.Collections.Generic;

/// <summary>
/// アセットバンドルごとの参照カウンタ。
/// ABLoaderが読み込み完了時に0で登録し、使う側がAddRef/RelRefで増減する。
/// 0まで減ったものはABLoader.ReleaseByRefCountで解放される。
/// </summary>
public class ABRefCounter : Dictionary<ABLocalURL, int> {

  /// <summary>
  /// 参照を1つ増やし、増やした後の数を返す。
  /// </summary>
  public int AddRef(ABLocalURL url) {
    if (url == null) return 0;
    int cur;
    TryGetValue(url, out cur);
    this[url] = cur + 1;
    return cur + 1;
  }

  /// <summary>
  /// 参照を1つ減らし（0より下にはしない）、減らした後の数を返す。
  /// 登録のないものは0を返す。
  /// </summary>
  public int RelRef(ABLocalURL url) {
    if (url == null) return 0;
    int cur;
    if (!TryGetValue(url, out cur)) return 0;
    if (cur > 0) cur--;
    this[url] = cur;
    return cur;
  }
}
