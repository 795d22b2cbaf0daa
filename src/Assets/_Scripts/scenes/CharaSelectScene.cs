/*
 * Runs the character list screen. After the fade-in the list scrolls and takes taps. Tapping a row
 * loads that character's equipment and standing image, fills DetailRoot and fades it in, and the
 * panel's close button fades it out and returns to the list. The state field decides which input
 * is handled each frame, and it is set to None during transitions so that taps are ignored until
 * the next step finishes.
 */
using UnityEngine;


//!
//!	@brief 手持ち魔神状態画面.
//!
public class CharaSelectScene : HSDLocalScene
{
	public Camera UICamera;
	public UICanvasFader CanvasFader;
	public SsMainMenu SsGlobalMenu;
	public CharaListSelectorRoot CharSel;
	public CharaDetailRoot DetailRoot;

	enum LocalState
	{
		None,
		ScrollPlaying,
		DisplayDetail
	}

	LocalState state;

	protected override void OnAwake()
	{
		base.OnAwake();

		CharSel.SetParentScene(this);

		// Row index i maps to character id i + 1. Taps outside ScrollPlaying are dropped, which
		// also stops a second tap while a detail is loading.
		CharSel.OnCellTapped = i => {
			if (state != LocalState.ScrollPlaying) {
				return;
			}

			state = LocalState.None;
			var charaEnt = doc.GetChara(i+1);

			var curentLevelUpEntry = CharactorMaster.GetEntry(i + 1, charaEnt.CappedLevel);
			var nextLevelUpEntry = CharactorMaster.GetEntry(i + 1, charaEnt.CappedLevel + 1);
			var pinfo = CharaPersonalMaster.GetEntryById(i + 1);

			// The lower bound is the current entry's TotalExpWork minus RequiredExp, and the upper
			// bound is its TotalExpWork.
			DetailRoot.SetLvExp(charaEnt.CappedLevel, charaEnt.TotalExp, curentLevelUpEntry.TotalExpWork - curentLevelUpEntry.RequiredExp, curentLevelUpEntry.TotalExpWork);
			DetailRoot.SetStatusValues(curentLevelUpEntry);
			DetailRoot.SetInfo(pinfo);

			var eq_info = doc.GetEquipItemAssetBundlePathesById(charaEnt);
			var grades = doc.GetItemIconGrades(charaEnt);

			var ch = CharaImages.GetCharaStandingImageAssetBundlePath(i+1);
			// The first three equipment paths and the standing image are requested together, and
			// the callback loads all four from the downloaded bundles.
			var f = new string[] { eq_info[0], eq_info[1], eq_info[2], ch };

			RequestAssetBundles(f,
				() => {
				var equips = eq_info.Map(e => LoadDownloadedAssetResult(e));
				var chtex = LoadDownloadedAssetResult(ch);
				
				DetailRoot.SetEquipTextures(equips, grades);
				DetailRoot.SetCharaTexture(chtex);

				DetailRoot.gameObject.SetActive(true);

				
				DetailRoot.FadeIn(() => {
						state = LocalState.DisplayDetail;
				});
			},
				() => {
			});
		};

		// Menu numbers not listed in the switch are ignored.
		SsGlobalMenu.OnMenuClicked = (int n) => {
			print(n);
			switch (n) {
			case 1:	// 町へ.
				state = LocalState.None;
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.PlayFadeOut(() => {
					WaitingScene.LoadWaitSceneForTown();
				});
				break;
			case 2:	// 魔神合成.
				state = LocalState.None;
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.SetFaderEnable(true);
				CanvasFader.PlayFadeOut(() => {
					WaitingScene.LoadWaitSceneForPrepare();
				});
				break;

			case 4:	// その他.
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.SetFaderEnable(true);
				CanvasFader.PlayFadeOut(() => {
					WaitingScene.LoadWaitSceneForOthers();
				});
				break;
			case 5:	// ダンジョンセレクトへ.
				state = LocalState.None;
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.PlayFadeOut(() => {
					WaitingScene.LoadWaitSceneForDungeonSelect();
				});
				break;
			}
		};

		state = LocalState.None;
	}

	protected override void OnStart()
	{
		base.OnStart();

		CanvasFader.SetFullBlack();
		CharSel.Init();
		DetailRoot.gameObject.SetActive(false);
		CanvasFader.PlayFadeIn(() => {
			state = LocalState.ScrollPlaying;
		});
	}

	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();

		// The global menu is checked every frame, whatever the state.
		Camera.main.MouseProcessIfDown(SsGlobalMenu.MouseProc);

		switch (state) {
		case LocalState.ScrollPlaying:
			CharSel.OnFrame();
			LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", new Camera[] { UICamera });

			if (Camera.main.MouseProcessIfDown(CharSel.CloseButton.CheckPointForInput)) {
				state = LocalState.None;
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.SetFaderEnable(true);
				CanvasFader.PlayFadeOut(() => {
					WaitingScene.LoadWaitSceneForPrepare();
				});
			}
			break;
		case LocalState.DisplayDetail:
			if (Camera.main.MouseProcessIfDown(DetailRoot.CloseButtonCheck)) {
				state = LocalState.None;
				DetailRoot.FadeOut(() => {
					LssProc.SetGameObjectActive(DetailRoot.CloseButton, false);
					DetailRoot.gameObject.SetActive(false);

					// This runs after the panel's fade-out has finished and the panel is hidden,
					// and before the list takes input again.
					EnsureRelease();
					state = LocalState.ScrollPlaying;
				});
			}
			break;
		}
	}
}
