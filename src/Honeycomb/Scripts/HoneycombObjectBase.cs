/// <summary>
/// Honeycombサーバーのオブジェクトとして保存されるもの。オブジェクトIDを持ちます。
/// </summary>
public interface HoneycombObjectBase
{
	string HoneyCombObjectId { get; set; }
}
