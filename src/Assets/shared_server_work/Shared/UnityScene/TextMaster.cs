/*
 * Extension helpers used by the table loaders and scenes: they log Unix times, turn yyyyMMdd
 * strings into instants, match days of the week against a comma list, convert ticks to seconds and
 * slice CSV rows. ActiveAttrs.InitInstance uses SubListAsFloat to read the trailing value columns
 * of each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LocalExt
{
	public static void AsUnixEpoch(this int ue)
	{
		Debug.LogWarning (((long)ue).CreateDateTime ().ToShortTimeString ());
	}

	public static void AsUnixEpoch(this long ue)
	{
		Debug.LogWarning (ue.CreateDateTime ().ToShortTimeString ());
	}

	/// <summary>
	/// Parses the date as UTC midnight and then subtracts 9 hours, giving the UTC instant at which
	/// that day begins at UTC+9, which is 15:00 UTC on the previous day. Null, empty or unparseable
	/// input returns DateTime.MinValue.
	/// </summary>
	public static DateTime YYYYMMDDtoJSTDateTime(this string yyyymmdd)
	{
		if (string.IsNullOrEmpty (yyyymmdd)) {
			return DateTime.MinValue;
		}

		DateTime dt = new DateTime ();
		if (DateTime.TryParseExact (yyyymmdd, "yyyyMMdd", null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out dt) == true) {
			dt = dt.AddHours (-9);
			return dt;
		} else {
			return DateTime.MinValue;
		}
	}

	/// <summary>
	/// Numbers 0 through 6 stand for Sunday through Saturday, and other numbers are ignored, so
	/// "1,3" matches only Monday and Wednesday.
	/// </summary>
	public static bool ContainsDay(this string dayGroup, DayOfWeek dow)
	{
		if (string.IsNullOrEmpty (dayGroup)) {
			return false;
		}
		var days = dayGroup.SplitToIntArray (',');
		foreach (var d in days) {
			switch (d) {
			case 0:
				if (dow == DayOfWeek.Sunday) return true;
				break;
			case 1:
				if (dow == DayOfWeek.Monday) return true;
				break;
			case 2:
				if (dow == DayOfWeek.Tuesday) return true;
				break;
			case 3:
				if (dow == DayOfWeek.Wednesday) return true;
				break;
			case 4:
				if (dow == DayOfWeek.Thursday) return true;
				break;
			case 5:
				if (dow == DayOfWeek.Friday) return true;
				break;
			case 6:
				if (dow == DayOfWeek.Saturday) return true;
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// There are 10,000,000 ticks per second, so this gives whole seconds since DateTime's zero
	/// point.
	/// </summary>
	public static long TickInSec(this DateTime dt)
	{
		return dt.Ticks / 10000000;
	}
		
	/// <summary>
	/// A begin at or past Count gives an empty array; a six-column row with begin 4 gives two
	/// floats. A non-numeric cell makes float.Parse throw.
	/// </summary>
	public static float[] SubListAsFloat(this List<string> src, int begin)
	{
		if (src == null) {
			return new float[0];
		}
		if (src.Count < begin) {
			return new float[0];
		}
		var arr = new float[src.Count - begin];
		for (var i = 0; i < arr.Length; i++) {
			arr [i] = float.Parse (src [begin + i]);
		}
		return arr;
	}

	public static List<int> SubListAsInt(this List<string> src, int begin)
	{
		var lst = new List<int> ();
		if (src == null) {
			return lst;
		}
		if (src.Count< begin) {
			return lst;
		}
		var cnt = src.Count - begin;
		for (var i = 0; i < cnt; i++) {
			lst.Add (int.Parse (src [i + begin]));
		}
		return lst;
	}
	public static List<T> SubList<T>(this List<T> src, int begin)
	{
		var lst = new List<T> ();
		if (src == null) {
			return lst;
		}
		if (src.Count< begin) {
			return lst;
		}
		var cnt = src.Count - begin;
		for (var i = 0; i < cnt; i++) {
			lst.Add (src [begin+i ]);
		}
		return lst;
	}

	/// <summary>
	/// This is a plain static method rather than an extension, and it returns true when no args are
	/// passed.
	/// </summary>
	public static bool TrueForAll<T>(Func<T,bool> judge , params T[] args) {
		foreach (var a in args) {
			if (!judge(a)) {
				return false;
			}
		}
		return true;
	}
}
