using System.Collections.Generic;

/// <summary>
/// 詳細画面などで一時的に参照を取ったアセットバンドルの結果を溜めておき、
/// 画面を閉じるときにまとめて参照を返す（0になったものは読み込んだABLoaderが解放する）。
/// </summary>
public static class ABResultBuffer {
  private static List<ABResult> entries = new List<ABResult>();

  public static void AddEntry(ABResult r) {
    if (r == null) return;
    entries.Add(r);
  }

  public static void AddEntries(ABResult[] rs) {
    if (rs == null) return;
    foreach (var r in rs) {
      AddEntry(r);
    }
  }

  public static void Release() {
    var loaders = new List<ABLoader>();
    foreach (var r in entries) {
      r.RelRef();
      if (r.Master != null && !loaders.Contains(r.Master)) {
        loaders.Add(r.Master);
      }
    }
    entries.Clear();
    loaders.ForEach(l => l.ReleaseByRefCount());
  }
}
