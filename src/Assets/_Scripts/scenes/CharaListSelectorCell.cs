/*
 * One row of the character list, 640 by 200 units. OnCreateWithSetData receives the scene from the
 * table, and OnCreate uses it to fill the row for character id i + 1. Once that character's
 * equipment asset bundles are ready, the row sets the HP gauge, level and equipment icons and then
 * loads the face icon. A row whose face icon loads as null is hidden.
 */
using UnityEngine;


public class CharaListSelectorCell : LocalMonoPrefabCellBase
{
	public SsSprite StatusCellBase;

	public SsSprite HPGauge;

	public TextMesh Contents;

	public Material ItemBaseMaterialForTexture;

	private HSDLocalScene scene;

	public override GameObject ThisGameObject {
		get { return gameObject; }
	}

	public override int ElementIndex { get; set; }

	public override void OnCreate(PrefabTableView parent, int i)
	{
		// If no scene was supplied through OnCreateWithSetData, the row is left untouched.
		if (scene == null) {
			return;
		}
		{
			int charaId = i + 1;

			var doc = scene.GetLocalDocuments();
			var charaEnt = doc.GetChara(charaId);

			// 画像付きのロード.
			scene.RequestAssetBundles(doc.GetEquipItemAssetBundlePathesById(charaEnt), () => {
				CharactorMaster.CharStatusEntry currentStatus =
					CharactorMaster.GetActiveStatus(doc, charaId, doc.GetCurrentLevelById(charaId));

				HPGaugeComponent.SetHPProc(HPGauge, doc.GetChara(charaId).CurrentHP, currentStatus.TotalMaxHP);
				
				HPGaugeComponent.SetRecoverButtonActive(
					doc.GetChara(charaId).CurrentHP,
					currentStatus.TotalMaxHP, false, null);

				StatusFieldComponent.SetLevelPart(
					StatusCellBase,
					doc.GetCurrentLevelById(charaId));

				// These textures come from the bundles requested above, so this step must stay
				// inside the completion callback.
				var charaeditex = doc.GetEquipItemAssetBundlePathesById(charaEnt).Map(eee => scene.LoadDownloadedAssetAsTexture(eee));
				var grades = doc.GetItemIconGrades(charaEnt);

				StatusFieldComponent.SetEquipTexturesPart(
					StatusCellBase,
					charaeditex,
					ItemBaseMaterialForTexture,
					grades);

				scene.LoadAssetBundleAsTexture(CharaImages.GetCharaFaceIconAssetBundlePath(charaId),
					t => {
						var faceicon = t;

						if (faceicon == null) {
							gameObject.SetActive(false);
							return;
						}

						gameObject.SetActive(true);
						StatusCellBase.SetNewTexture("ch_face", faceicon);

					}, w => { });
			}, () => { });
		}
	}

	public override void OnCreateWithSetData(object src)
	{
		scene = src as HSDLocalScene;
	}

	public override void OnRecycle(int i)
	{
	}

	public override float PrefabWidth {
		get { return 640.0f; }
	}

	public override float PrefabHeight {
		get { return 200.0f; }
	}
}
