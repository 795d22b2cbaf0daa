/*
 * Turns a dotted version string into three numbers joined by underscores, padding missing parts
 * with 0 and ignoring any part after the third. Each part goes through ToInt32Or with 0 as its
 * argument. A one-part string such as "9" takes the {0}_0_0 branch, while null or empty input
 * gives 0_0_0.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

public static class HCVersionFormat
{
	public static string ToHCVersionFormat(this string ver)
	{
		if (string.IsNullOrEmpty(ver))
			return "0_0_0";
		string[] valuesInfo = ver.Split(new char[]{ '.' });
		if (valuesInfo.Length >= 3)
			return string.Format("{0}_{1}_{2}", valuesInfo[0].ToInt32Or(0), valuesInfo[1].ToInt32Or(0), valuesInfo[2].ToInt32Or(0));
		if (valuesInfo.Length >= 2)
			return string.Format("{0}_{1}_0", valuesInfo[0].ToInt32Or(0), valuesInfo[1].ToInt32Or(0));
		if (valuesInfo.Length >= 1)
			return string.Format("{0}_0_0", valuesInfo[0].ToInt32Or(0));
		
		return "0_0_0";
	}
}
