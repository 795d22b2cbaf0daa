/*
 * Draws and hit-tests a bar of five tabs on one SsSprite, numbered 1 to 5 in the order home,
 * preparation, shop, others, dungeon. A hit switches that tab's picture to its second row through
 * SetPartsState and reports the number through OnMenuClicked. MouseProc tests all tabs, and each
 * CheckGlobalMenu method tests one.
 */
using UnityEngine;

public class SsMainMenu : LocalMono {
	public SsSprite ThisMainSprite;

	//////////////////////////////////////////
	// Callbacks
	//////////////////////////////////////////
	public System.Action<int> OnMenuClicked = (int n) => {
	};

	protected override void OnAwake () {
		base.OnAwake ();
	}

	/// <summary>
	/// Picks a 104-wide cell in the tab's column, row 0 for isHead and row 1 otherwise. Example: no
	/// 3 with isHead false gives sx 208 and sy 104, so the rectangle is (208,224)-(312,328).
	/// Dungeon's cell is 184 wide, and numbers outside 1 to 5 leave the sprite unchanged.
	/// </summary>
	public void SetPartsState (int no, bool isHead) {
		int sx = (no - 1) * 104;
		int sy = isHead ? 0 * 104 : 1 * 104;
		switch (no) {
		case 1:
			ThisMainSprite.SetPictAreaTemporary ("home", sx, 120 + sy, sx + 104, 224 + sy);
			break;
		case 2:
			ThisMainSprite.SetPictAreaTemporary ("preparation", sx, 120 + sy, sx + 104, 224 + sy);
			break;
		case 3:
			ThisMainSprite.SetPictAreaTemporary ("shop", sx, 120 + sy, sx + 104, 224 + sy);
			break;
		case 4:
			ThisMainSprite.SetPictAreaTemporary ("others", sx, 120 + sy, sx + 104, 224 + sy);
			break;
		case 5:
			ThisMainSprite.SetPictAreaTemporary ("dungeon", sx, 120 + sy, sx + 184, 224 + sy);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Tabs are tested in this order and the first hit wins; true means a tab took the click.
	/// </summary>
	public bool MouseProc (Vector3 v) {
		if (ThisMainSprite.CheckPointForInput (v, "home")) {
			SetPartsState (1, false);
			OnMenuClicked (1);
			return true;
		} else if (ThisMainSprite.CheckPointForInput (v, "preparation")) {
			SetPartsState (2, false);
			OnMenuClicked (2);
			return true;
		} else if (ThisMainSprite.CheckPointForInput (v, "shop")) {
			SetPartsState (3, false);
			OnMenuClicked (3);
			return true;
		} else if (ThisMainSprite.CheckPointForInput (v, "others")) {
			SetPartsState (4, false);
			OnMenuClicked (4);
			return true;
		} else if (ThisMainSprite.CheckPointForInput (v, "dungeon")) {
			SetPartsState (5, false);
			OnMenuClicked (5);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Tests only the home tab and reports 1.
	/// </summary>
	public bool CheckGlobalMenuCaravan (Vector3 v) {
		if (ThisMainSprite.CheckPointForInput (v, "home")) {
			SetPartsState (1, false);
			OnMenuClicked (1);
			return true;
		}
		return false;
	}

	public bool CheckGlobalMenuItem (Vector3 v) {
		if (ThisMainSprite.CheckPointForInput (v, "preparation")) {
			SetPartsState (2, false);
			OnMenuClicked (2);
			return true;
		}
		return false;
	}

	public bool CheckGlobalMenuShop (Vector3 v) {
		if (ThisMainSprite.CheckPointForInput (v, "shop")) {
			SetPartsState (3, false);
			OnMenuClicked (3);
			return true;
		}
		return false;
	}

	public bool CheckGlobalMenuOthers (Vector3 v) {
		if (ThisMainSprite.CheckPointForInput (v, "others")) {
			SetPartsState (4, false);
			OnMenuClicked (4);
			return true;
		}
		return false;
	}

	public bool CheckGlobalMenuDungeonSelect (Vector3 v) {
		if (ThisMainSprite.CheckPointForInput (v, "dungeon")) {
			SetPartsState (5, false);
			OnMenuClicked (5);
			return true;
		}
		return false;
	}
}
