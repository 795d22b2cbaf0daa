/*
 * Fills the first three status cells from the first three attribute lists, none with the stronger
 * marker. Both arrays must have at least three entries.
 */
using System.Collections.Generic;

using UnityEngine;


public class SsItemStatsEffectLayer : LocalMono {
	public SsItemStatsCell[] Cells;

	public void SetAttrInfoForStatus(List<HSDItemActiveAttr>[] askills) {
		this.Cells[0].SetState(askills[0], false);
		this.Cells[1].SetState(askills[1], false);
		this.Cells[2].SetState(askills[2], false);
	}
}
