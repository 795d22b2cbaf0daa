/*
 * Parses comma-separated attribute specs whose parts are separated by colons: one draws a weighted
 * random pair, and the others extract ids alone or id and level pairs.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;

using System;
using System.IO;


using S = System.String;
using V2 = UnityEngine.Vector2;
using V3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;
using Q4 = UnityEngine.Quaternion;
using GameObject = UnityEngine.GameObject;
using A = System.Attribute;
using OA = HSDSerialize.OmitAttribute;
using MemberInfo = System.Reflection.MemberInfo;
using FieldInfo = System.Reflection.FieldInfo;
using TimeSpan = System.TimeSpan;
using ActionByte   = System.Action<byte>;

public static class StringExtForItem {
	
	/// <summary>
	/// Choose one int value by weight
	/// </summary>
	public static UniRx.Tuple<int,int> ChooseOneFromWeightedAttrDef( this string source) {
		// For example, "3:2:10,5:1:30" registers (3,2) with weight 10 and (5,1) with weight 30.
		// Spans with fewer than three integers are skipped, and (-1,-1) is passed as the chooser's
		// default.
		string[] attrs = source.Split( ',');
		var rc = new RandomChoose<UniRx.Tuple<int,int>>( UniRx.Tuple.Create(-1, -1));
		foreach (var pwSpan in attrs) {
			int[] pwArray= pwSpan.SplitToIntArray( ':');
			if (pwArray.Length < 3) continue;
			rc.RegisterChoice( UniRx.Tuple.Create( pwArray[0], pwArray[1]), pwArray[2]);
		}
		return rc.Draw();
	}
	
	/// <summary>
	/// Convert attribute string to int[]
	/// </summary>
	/// <returns>The attributes.</returns>
	///Spec: id:level:weight, id:level:weight...
	public static int[] ToFixedAttrs( this string source) {
		if (source == null) return new int[0];
		string[] attrs = source.Split(',');
		int[] rc = new int[ attrs.Length];
		// Null or empty input gives an empty array. Otherwise only the first number of each span
		// is kept, so "4:2:10,7:1:5" gives [4, 7].
		if (attrs.Length == 1 && String.IsNullOrEmpty(attrs[0])) {
			return new int[]{};
		}
		int i = 0;
		foreach (var pwSpan in attrs) {
			rc[ i] = pwSpan.SplitToIntArray( ':')[0];
			i++;
		}
		return rc;
	}

	

	public static List<UniRx.Tuple<int,int>> ToFixedAttrAndLevels( this string source) {
		var rc = new List<UniRx.Tuple<int, int>>();
		if (source == null) return rc;
		string[] attrs = source.Split(',');
		if (attrs.Length == 1 && String.IsNullOrEmpty(attrs[0])) {
			return rc;
		}

		foreach (var attrStr in attrs) {
			var pair = attrStr.SplitToIntArray( ':');
			// Spans with fewer than two integers are dropped, so "4:2,7" gives one pair, (4, 2).
			if (pair.Length < 2) continue;
			var anAttr = new UniRx.Tuple<int, int>(pair[0], pair[1]);
			rc.Add( anAttr);
		}
		return rc;
	}

}
