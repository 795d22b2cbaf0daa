/*
 * Lists characters for sale as a table view: cells read entries from the data source's list, the
 * cell count is capped by screen height, and face textures load through the scene given to
 * SetParentScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class BuyCharasSelectorRootComponent : PrefabTableView {
	public SsSprite CloseButton;//クローズボタンを追加

	HSDLocalScene scene;

	public HSDLocalScene GetScene {
		get { return scene; }
	}

	public void SetParentScene(HSDLocalScene s) {
		scene = s;
	}

	/// <summary>
	/// Returns null for a negative index, a missing source, a source that is not an entry list, or
	/// an index past its end.
	/// </summary>
	public override object ProvideDataForCell(int i) {
		if (i < 0) return null;
		if (DataSource == null) return null;
		var l = DataSource.DataSource as List<CharaPersonalMaster.PersonalEntry>;
		if (l == null) return null;
		if (l.Count <= i) return null;
		return l[i];
	}

	protected override void OnStart() {
		base.OnStart();
	}

	//CloseButtonのヒットを判定する
	public bool CheckCloseButton(UnityEngine.Vector3 pos) {
		// The sound plays on every call, before the hit test.
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
		return CloseButton.CheckPointForInput(pos);
	}

	public override int MaxCells {
		get {
			var l = DataSource.DataSource as List<CharaPersonalMaster.PersonalEntry>;
			int count = 0;
			if (l != null) count = l.Count;
			// Integer division: with 1080 pixels, 1080 / 192 + 3 = 8, so 20 entries give 8 cells.
			return Mathf.Min(count, Screen.height / 192 + 3);
		}
	}

	public bool IsDataReady {
		get {
			return this.scene != null;
		}
	}

	public void RequireCharFaceTexture(int i, Action<UnityEngine.Texture> par) {
		scene.LoadAssetBundleAsTexture(CharaImages.GetCharaFaceIconAssetBundlePath(i), par, w => {
		});
	}

}
