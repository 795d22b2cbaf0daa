/*
 * Lays out a row of drop-item cells on the DropItemsBase sprite, where cell i is addressed by
 * parts with the two-digit suffix i+1 (i = 0 gives "tr_icon01"). OnStart records the scene
 * positions of the base and the boss mark. AdjustAll shifts the row from those positions by the
 * number of cells in use, re-places the stronger icons and places the boss mark. The per-cell
 * setters then pick each cell's icon texture, unknown overlay, box art and frame art.
 */
using UnityEngine;

public class DropItemsComponent : LocalMono {
	public SsSprite DropItemsBase = null;
	public SsSprite BossMark = null;
	public Material UnknownItemIconMaterial = null;
	public SsSprite[] StrongerIcons = null;

	public string[] CurrentDropItemPathes = null;

	private Vector3 originalPos = Vector3.zero;
	private Vector3 originalBossMarkPos = Vector3.zero;

	protected override void OnStart() {
		base.OnStart();
		// Places the icons from the base's part centres before the positions are recorded, so
		// AdjustAll offsets are measured from the scene layout.
		SetStrongerIconPos();
		originalPos = DropItemsBase.transform.position;
		originalBossMarkPos = BossMark.transform.position;
	}

	private void SetStrongerIconPos() {
		for (int i = 0; i < StrongerIcons.Length; i++) {
			// Each icon follows the centre of its cell's base part rather than a fixed offset, for
			// example icon 0 sits on "tr_base01".
			StrongerIcons[i].SetPosition2D(DropItemsBase.GetCenterOfPart("tr_base"+(i+1).ToString("d2")));
		}
	}

	public void SetItemStrongerIcon(int i, ItemsMaster.ItemImplEntry item, HSDLocalDocuments doc) {
		int value = doc.GetCurrentMainValue(item.ItemType);
		StrongerIcons[i].AnimFrame = 0;
		// The icon shows only when MaxValue is above the current main value for that item type;
		// for example 5 against 3 shows it, and 5 against 5 hides it.
		StrongerIcons[i].SetGameObjectActive(item.MaxValue > value);
	}

	public void SetItemStrongIconActiveFalse(int i) {
		StrongerIcons[i].SetGameObjectActive(false);
	}

	public void AdjustAll(int len, int bossDropPos) {
		//整体设置
		Vector3 offset = new Vector3(52 * (6 - len), 0, 0);
		DropItemsBase.transform.position = originalPos + offset;
		//更强图标
		SetStrongerIconPos();
		//BOSS标记
		if (bossDropPos < 0) {
			BossMark.SetGameObjectActive(false);
		} else {
			// For example, bossDropPos 2 with len 4 places the mark at 208 + 104 = 312 from its
			// recorded position.
			Vector3 offsetBoss = new Vector3(104 * bossDropPos, 0, 0);
			offsetBoss += offset;
			BossMark.SetGameObjectActive(true);
			BossMark.SetPosition2D(originalBossMarkPos + offsetBoss);
		}
	}

	public void SetCellVisible(int i, bool b) {
		// Hiding a cell forces off all four of its parts and deactivates its stronger icon, and
		// showing it reverses both.
		DropItemsBase.SetForceInvisibleState("tr_icon"+(i+1).ToString("d2"), !b);
		DropItemsBase.SetForceInvisibleState("tr_base"+(i+1).ToString("d2"), !b);
		DropItemsBase.SetForceInvisibleState("tr_box"+(i+1).ToString("d2"), !b);
		DropItemsBase.SetForceInvisibleState("tr_question"+(i+1).ToString("d2"), !b);
		StrongerIcons[i].SetGameObjectActive(b);
	}

	public void SetItemUnknown(int i, Texture texture) {
		DropItemsBase.SetNewTexture("tr_icon"+(i+1).ToString("d2"), texture);
		// An unknown item shows its texture at 0.3 alpha under the question mark, and
		// SetItemTexture undoes both.
		DropItemsBase.GetPart("tr_icon"+(i+1).ToString("d2")).ForceAlpha(0.3f);
		DropItemsBase.SetForceVisible("tr_question"+(i+1).ToString("d2"), true);
	}

	public void SetItemTexture(int i, Texture texture) {
		DropItemsBase.SetNewTexture("tr_icon"+(i+1).ToString("d2"), texture);
		DropItemsBase.GetPart("tr_icon"+(i+1).ToString("d2")).ForceAlpha(1f);
		DropItemsBase.SetForceVisible("tr_question"+(i+1).ToString("d2"), false);
	}

	public void SetItemBoxIcon(int i, ItemsMaster.ItemImplEntry item) {
		// ChestType picks the repeat index along X, offset by one, so ChestType 1 uses index 0.
		DropItemsBase.SetPictAreaTemporaryForUnitRepeatX("tr_box"+(i+1).ToString("d2"), 136, 464, 56, 32, item.ChestType - 1);
	}

	public void SetItemFrameBase(int i, ItemsMaster.ItemImplEntry item) {
		// The defaults match case 1, so a ChestType outside 0 to 3 gets the same art as 1; v is
		// passed before u below.
		int v = 1664;
		int u = 0;
		switch (item.ChestType) {
		case 0:
			u = 96;
			v = 1664;
			break;
		case 1:
			u = 0;
			v = 1664;
			break;
		case 2:
			u = 0;
			v = 1856;
			break;
		case 3:
			u = 0;
			v = 1952;
			break;
		}
		DropItemsBase.SetPictAreaTemporary("tr_base"+(i+1).ToString("d2"), v, u);
	}
}
