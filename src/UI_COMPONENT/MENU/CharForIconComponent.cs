/*
 * Shows a character with its equipped weapon and shield as one icon: the three sprites start
 * hidden, SetContentsActive shows or hides them together, and SetCurrentChara fills them with
 * textures loaded through the scene.
 */
using UnityEngine;

public class CharForIconComponent : LocalMono {
	public SsSprite CharaMain;
	public SsSprite Weapon;
	public SsSprite Shileld;

	protected override void OnStart() {
		base.OnStart();
		LssProc.SetGameObjectActive(CharaMain, false);
		LssProc.SetGameObjectActive(Weapon, false);
		LssProc.SetGameObjectActive(Shileld, false);
	}

	public void SetContentsActive(bool b) {
		LssProc.SetGameObjectActive(CharaMain, b);
		LssProc.SetGameObjectActive(Weapon, b);
		LssProc.SetGameObjectActive(Shileld, b);
	}

	public void SetCurrentChara(int charaId, HSDLocalScene scene) {
		var tex = scene.LoadDownloadedAssetAsTexture(

			CharaImages.GetCharaTextureForDungeonAssetBundlePath(charaId)) as UnityEngine.Texture2D;
		// The same character texture goes onto all five parts of the main sprite.
		CharaMain.SetNewTexture("part 1", tex);
		CharaMain.SetNewTexture("part 2", tex);
		CharaMain.SetNewTexture("part 3", tex);
		CharaMain.SetNewTexture("part 4", tex);
		CharaMain.SetNewTexture("part 5", tex);

		var cptt = scene.GetLocalDocuments()
			.GetEquippedItemImageAssetBundlePathes().Map(eee =>
			scene.LoadDownloadedAssetAsTexture(eee));

		// Entry 0 of the equipped item paths feeds the weapon and entry 1 the shield, so the list
		// needs at least two entries.
		Weapon.SetNewTexture("part 2 (1)", cptt[0] as UnityEngine.Texture2D);
		Shileld.SetNewTexture("part 1", cptt[1] as UnityEngine.Texture2D);
	}


}
