/// <summary>
/// 威力値を持つアイテムです。武器なら攻撃力とクリティカル、防具なら防御力。
/// </summary>
public interface ItemValuesEntry
{
	float MainValue { get; }
	float SubValue { get; }

	void SetValues(float Main, float Sub);
}
