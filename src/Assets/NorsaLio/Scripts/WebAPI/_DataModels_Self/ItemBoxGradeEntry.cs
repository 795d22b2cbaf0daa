/// <summary>
/// 宝箱のグレードを持つアイテムです。
/// </summary>
public interface ItemBoxGradeEntry
{
	int BoxGrade { get; }

	/// 表示用のグレード（祈願チケットは3）
	int BoxGradeForDisplay { get; }
}
