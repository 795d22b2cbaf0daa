/// <summary>
/// Honeycombサーバーから提供される（サーバーのオブジェクトになる）アイテムの印です。
/// </summary>
public interface HCServerProvidedItem
{
}
