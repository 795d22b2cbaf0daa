/// <summary>
/// ダンジョンでのドロップが予約されたアイテムです。
/// </summary>
public interface ItemDropReservedEntry
{
	int DropFloor { get; set; }
	bool IsNewDropGroup { get; set; }
	bool IsNormalEntry { get; set; }
	bool IsBoostEntry { get; set; }
}
