/*
 * Chooses a banner title by moving the "title" part's picture area down 48 units per index, so
 * index 2 reads from y 96.
 */
using UnityEngine;


public static class SsBannerChanger {
	public static void ChangeBannerTtile(SsSprite target, int titleIndex) {
		target.SetPictAreaTemporary("title", 0, 48 * titleIndex);
	}
}
