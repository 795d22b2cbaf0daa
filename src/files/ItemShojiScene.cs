/*
 * Runs the item possession screen: a list of owned items whose cell taps open a detail window, a
 * global menu that fades out to other scenes, and a back button that leads to the preparation
 * scene. The state field decides which input OnPlayerUpdate handles. Playing sends taps to the
 * list, menu and back button. WindowOpen sends the back key and taps to the detail window. None
 * ignores input while a window opens or a fade runs.
 */
using UnityEngine;

using System;

using System.Collections.Generic;
using System.Security;

using PossessionMap = System.Collections.Generic.Dictionary<int, PossessionItemData>;
using MasterToPossessionMap = System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, PossessionItemData>>;

public class ItemShojiScene : HSDLocalScene
{
	public SsSprite MainSprite;
	
	public SsSprite ItemDetailWindow;

    public ShojiItemDetailComponent ItemDetailWindowComponent;

    public GameObject ItemDetailWindowObject;
	
	public TextMesh ItemDetailText;
	
	public CommonFader Fader;
	public UICanvasFader CanvasFader;

    public LocalAnchorPoints GUIAnchor;

    public Canvas MainCanvas;

	public SsMessageWindows MessageDialog;
	
	public StatusFieldComponent StatusField;
	
	public HPGaugeComponent HPGauge;
	
	public StatusParamsComponent StatusParameters;
	
	public CharaDetailRoot TownCharaDetailRoot;
	
	public SsMainMenu SsGlobalMenu;
	
	public PossesionRootComponent BaseWindowPossession;
	
	public WindowCompoAfterComponent CompoAfterWindow;
	
	public WindowSaleVerifyComponent SaleVerifyWindow;
	
	public Window02Component SaleResultMessageWindow;
	
	public SsSprite Banner;
	
    enum LocalState
	{
		None,
		FadeIn,
		Playing,
		ConfirmSale,
		ResultSale,
        WindowOpen,
	}
	
	/// <summary>
	/// Holds the enum default None until OnStart sets Playing, so no input is handled before the
	/// scene has started.
	/// </summary>
	LocalState state;
	
	DateTime current;
	
	protected override void OnAwake()
	{
		base.OnAwake();

		BCGoogleAds.ShowBanner();

        ItemDetailWindowObject.SetActive(false);

        BaseWindowPossession.SetItemData(doc.CreatePossessionItemDataList());
        // State drops to None while the half-black fader and the detail window appear, and becomes
        // WindowOpen only when the window's start callback fires.
        BaseWindowPossession.OnCellTapped = (n, itemData) =>
        {
            state = LocalState.None;

            Fader.PlayHalfBlack(-100f);

            ItemDetailWindowObject.SetActive(true);
            ItemDetailWindowComponent.SetActiveAndStart(itemData, () => {
                state = LocalState.WindowOpen;
            });
        };

        // Hides the fader and returns to Playing, so the list, menu and back button take taps
        // again.
        ItemDetailWindowComponent.OnCanceled = () =>
        {
            state = LocalState.None;
            
            LocalMonoExt.SetGameObjectActive(Fader, false);
            
            state = LocalState.Playing;
        };
		
		// Menu indices map to destinations: 1 town, 2 preparation, 3 shop main, 4 others, 5
		// dungeon select; each turns on the canvas fader and loads the wait scene only after the
		// fade-out completes.
		SsGlobalMenu.OnMenuClicked = (x) => {

            switch(x)
			{
			case 1:
				state = LocalState.None;

                CanvasFader.gameObject.SetActive(true);
                CanvasFader.SetFaderEnable(true);
                CanvasFader.PlayFadeOut(() => {
                    WaitingScene.LoadWaitSceneForTown();
                });
				break;
			case 2:
				state = LocalState.None;
				
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
				
                CanvasFader.gameObject.SetActive(true);
                CanvasFader.SetFaderEnable(true);
                CanvasFader.PlayFadeOut(() => {
                    WaitingScene.LoadWaitSceneForPrepare();
                });
				break;
			case 3:
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);

                CanvasFader.gameObject.SetActive(true);
                CanvasFader.SetFaderEnable(true);
                // Only the shop route starts its fade-out from full black.
                CanvasFader.SetFullBlackToFadeout();
                CanvasFader.PlayFadeOut(() => {
                    WaitingScene.LoadWaitSceneForShopMain();
                });
				break;
			case 4:
                CanvasFader.gameObject.SetActive(true);
                CanvasFader.SetFaderEnable(true);
                CanvasFader.PlayFadeOut(() => {
                    WaitingScene.LoadWaitSceneForOthers();
                });
				break;
			case 5:
				state = LocalState.None;

                CanvasFader.gameObject.SetActive(true);
                CanvasFader.SetFaderEnable(true);
                CanvasFader.PlayFadeOut(() => {
                    WaitingScene.LoadWaitSceneForDungeonSelect();
                });
				break;
			}
		};
	}
	
	protected override void OnStart()
	{
		base.OnStart();

		current = DateTime.UtcNow;

		Banner.SetPictAreaTemporary("title", 0, 576);


		BaseWindowPossession.BackButton.gameObject.SetActive(true);

		state = LocalState.Playing;
	}
	
	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();

		switch (state)
		{
        case LocalState.WindowOpen:
        {
            // The back key goes to the detail window and returns early, so no tap is processed in
            // the same frame.
            if (InputExt.IfBackKeyProcess())
            {
                ItemDetailWindowComponent.BackKeyProcess();
                return;
            }

            InputExt.MouseProcessIfDown(Camera.main, ItemDetailWindowComponent.MouseProc);

            ItemDetailWindowComponent.RedrawKigenTimeVisible();
        }
            break;
		case LocalState.Playing:
		{

			BaseWindowPossession.RedrawTimeVisuble();

			// The else-if chain gives the list first claim on a tap, then the global menu, then
			// the back button or back key; a later handler runs only when the earlier calls return
			// false.
			if (InputExt.MouseProcessIfDown(Camera.main, BaseWindowPossession.MouseProc))
			{
			}
			else if (InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.MouseProc))
			{
			}
			else if (InputExt.MouseProcessIfDown(Camera.main, BaseWindowPossession.CheckBackButton) || InputExt.IfBackKeyProcess())
			{
				// The listed parts of the back button blink first; state becomes None only when
				// the blink finishes, and then the fade-out leads to the preparation scene.
				LssProc.BlinkSpritesForUI(BaseWindowPossession.BackButton, this, new string[]{"part 1", "part 2", "icon"}, () => {

					state = LocalState.None;

					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);

					CanvasFader.gameObject.SetActive(true);
					CanvasFader.SetFaderEnable(true);
					CanvasFader.PlayFadeOut(() => {
						WaitingScene.LoadWaitSceneForPrepare();
					});

				});
			}
		}

		break;
		}
	}

	protected override void OnChangeFocus(bool focusStatus)
	{
		base.OnChangeFocus(focusStatus);

		// Set on every focus change, whether focus is gained or lost.
		ForcusComesBack = true;
	}
}
