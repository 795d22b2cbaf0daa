using System;
using UnityEngine;

/// <summary>
/// PlayerPrefs の拡張
/// </summary>
public static class PlayerPrefsExt
{
	/// <summary>
	/// 1日1回の処理か調べる。
	/// now に dayStartHourOffset 時間を足した日付を「今日」とし、key に保存された日付と違えば
	/// 今日の日付を保存して true を返す（同じ日の2回目以降は false）。
	/// 例: now=日本時間, dayStartHourOffset=-4 なら日付は朝4時に変わる。
	/// </summary>
	public static bool CheckAndSetDaily(string key, DateTime now, int dayStartHourOffset)
	{
		string today = now.AddHours(dayStartHourOffset).ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
		if (PlayerPrefs.GetString(key, string.Empty) == today) {
			return false;
		}
		PlayerPrefs.SetString(key, today);
		PlayerPrefs.Save();
		return true;
	}
}
