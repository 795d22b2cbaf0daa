/// <summary>
/// 数字スプライトの一文字の幅（テクスチャ上の並びの間隔）
/// </summary>
public enum FontSize
{
	SS = 12,
	L = 16,
}

/// <summary>
/// FontSize で数字の絵を選ぶ
/// </summary>
public static class FontSizeSsSpriteExt
{
	public static void SetPictAreaTemporaryForDigit(this SsSprite target, string name, int left, int top, FontSize size, int digit)
	{
		target.SetPictAreaTemporaryForDigit(name, left, top, (int)size, digit);
	}

	public static void SetPictAreaTemporaryForTrimmedDigit(this SsSprite target, string name, int left, int top, FontSize size, int digit)
	{
		target.SetPictAreaTemporaryForTrimmedDigit(name, left, top, (int)size, digit);
	}
}
