/*
 * Shows up to three active-attribute icons on the sprite parts item_stats_icon01 to
 * item_stats_icon03, plus an optional "stronger" marker. The list is laid out in reverse:
 * askills[0] goes to icon 3, askills[1] to icon 2, and askills[2] to icon 1. Unused slots get
 * HSActiveAttrType.None. Each icon is picked by pointing the part's picture area at a column of
 * one texture row.
 */
using System.Collections.Generic;

using UnityEngine;

public class SsItemStatsCell : LocalMono {
	public SsSprite SsStatsPart;
	public SsSprite SsStrongerPart;

	public void SetState(List<HSDItemActiveAttr> askills, bool stronger) {
		// A null list hides the stronger marker and sets all three slots to None.
		if (askills == null) {
			this.ClearAll();
			return;
		}
		SetStrongerFlag(stronger);
		// With two attributes, icons 3 and 2 get askills[0] and askills[1], and icon 1 gets None.
		for (int i = 0; i < 3; ++i) {
			if (askills.Count <= i) {
				this.SetStatsAttrIcon(3 - i, HSActiveAttrType.None);
			} else {
				this.SetStatsAttrIcon(3 - i, askills[i].AttrType);
			}
		}
	}

	public static void SetAttrState(SsSprite StatsPart, List<HSDItemActiveAttr> askills) {
		if (askills == null) {
			SetStatsAttrIconProc(StatsPart, 1, HSActiveAttrType.None);
			SetStatsAttrIconProc(StatsPart, 2, HSActiveAttrType.None);
			SetStatsAttrIconProc(StatsPart, 3, HSActiveAttrType.None);
			return;
		}
		for (int i = 0; i < 3; ++i) {
			if (askills.Count <= i) {
				SetStatsAttrIconProc(StatsPart, 3 - i, HSActiveAttrType.None);
			} else {
				SetStatsAttrIconProc(StatsPart, 3 - i, askills[i].AttrType);
			}
		}
	}

	public void ClearAll() {
		this.SetStrongerFlag(false);
		this.SetStatsAttrIcon(1, HSActiveAttrType.None);
		this.SetStatsAttrIcon(2, HSActiveAttrType.None);
		this.SetStatsAttrIcon(3, HSActiveAttrType.None);
	}

	public void SetStrongerFlag(bool b) {
		if (this.SsStrongerPart == null) {
			return;
		}
		if (b) {
			// Showing the marker first sets its end frame to the animation's end frame. A null
			// marker part is skipped entirely.
			this.SsStrongerPart.EndFrame = this.SsStrongerPart.Animation.EndFrame;
		}
		LssProc.SetGameObjectActive(this.SsStrongerPart, b);
	}

	public void SetStatsAttrIcon(int n, HSActiveAttrType attr) {
		SetStatsAttrIconProc(this.SsStatsPart, n, attr);
	}

	public static void SetStatsAttrIconProc(SsSprite ssp, int n, HSActiveAttrType attr) {
		string attrName = string.Format("item_stats_icon{0:D2}", n);
		// Negative attribute values hide the part. Other values un-hide it and set its picture
		// area.
		if (attr < 0) {
			ssp.SetForceInvisibleState(attrName, true);
		} else {
			ssp.SetForceInvisibleState(attrName, false);
			var before = attr.ToIndexForCommonIcon();
			if (attr < (HSActiveAttrType)1005) {
				// x moves 24 units per icon index from 1760, and y is fixed at 96. For example,
				// index 3 gives x 1832.
				ssp.SetPictAreaTemporary(attrName, 1760 + 24 * before, 96);
			} else {
				ssp.SetPictAreaTemporary(attrName, 1760 + 24 * GetRegIconTexOffset(before), 96);
			}
		}
	}
	private static int GetRegIconTexOffset(int before) {
		// Indexes 5 to 7 shift by 4; others map to 0. For example, 6 becomes 10, giving x 1760 +
		// 240 = 2000.
		if (before <= 4 || before >= 8) {
			return 0;
		} else {
			return before + 4;
		}
	}
}
