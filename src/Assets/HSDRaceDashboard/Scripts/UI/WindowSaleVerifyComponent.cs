/*
 * Confirmation window for selling selected equipment. StartWindow sets the localized price message
 * and enters the waiting state. The next player update runs initProc, which requests the item icon
 * bundles, fills the icon slots once they load, and plays the opening animation. Touches go
 * through MouseProc. The sell and close buttons blink, play a sound and fire their callbacks, then
 * CloseWindow releases the icon bundles and reverses the animation before raising
 * OnCloseAnimationFinished.
 */
using UnityEngine;
using System;

public class WindowSaleVerifyComponent : LocalMono {
    HSDLocalScene scene;
    public Material MatForItemFrame;
    public SsSprite MainWindowSprite;
    public TextMesh WindowMessage;
    LocalState lstate = LocalState.None;
    EquipWindowState ewst;
    /// <summary>
    /// Paths of the requested icon bundles, kept so decrSelectedEquipsRefCount releases the same
    /// entries on close.
    /// </summary>
    string[] abPathes;
    public Action OnCloseClicked = () => { };
    public Action OnExecuteClicked = () => { };
    public Action OnCloseAnimationFinished = () => { };
    public HSDLocalScene ParentScene {
        set {
            scene = value;
        }
    }
    private enum LocalState {
        None, WaitForLoadAssets, Playing,
    }

    void initProc() {
        // Resetting the state first stops OnPlayerUpdate from requesting the bundles again on
        // later frames; the window stays inactive until the icons are placed.
        lstate = LocalState.None;
        gameObject.SetActive(false);
        var docs = scene.GetLocalDocuments();
        var items = docs.GetSelectedItem(ewst);
        var itemAbPaths = items.Map(e => e.ItemIconAssetBundlePath);
        abPathes = itemAbPaths;
        scene.RequestAssetBundles(
            itemAbPaths,
            () => {
                // Always walks all ten slots, icon_item01 to icon_item10. With 3 items, slots 1–3
                // get icons and their item grade for the frame, and slots 4–10 get hidden icons
                // and grade 0; items beyond ten are not shown.
                for ( int j = 0; j < 10; ++j ) {
                    var n = String.Format("icon_item{0:D2}", j + 1);
                    var f = String.Format("icon_base{0:D2}", j + 1);
                    if ( j >= itemAbPaths.Length ) {
                        MainWindowSprite.SetHideFlagTemporary(n, 5, true);
                        MainWindowSprite.ChangeMaterialAndSetNewSize(f, MatForItemFrame);
                        MainWindowSprite.SetPictAreaTemporaryForUnitRepeatX(f, 0, 0, 96, 96, 0);
                    } else {
                        MainWindowSprite.SetHideFlagTemporary(n, 5, false);
                        MainWindowSprite.SetNewTexture(n, scene.LoadDownloadedAssetAsTexture(itemAbPaths[j]));
                        MainWindowSprite.ChangeMaterialAndSetNewSize(f, MatForItemFrame);
                        MainWindowSprite.SetPictAreaTemporaryForUnitRepeatX(f, 0, 0, 96, 96, items[j].ItemIconGrade);
                    }
                }
                gameObject.SetActive(true);

                // Plays the opening animation once, forward from the start frame; the message is
                // hidden until it finishes.
                MainWindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
                MainWindowSprite.PlayCount = 1;
                MainWindowSprite.AnimFrame = MainWindowSprite.StartFrame;
                MainWindowSprite.Play();
                WindowMessage.gameObject.SetActive(false);
                MainWindowSprite.AnimationFinished = sss => {
                    WindowMessage.gameObject.SetActive(true);
                };

                lstate = LocalState.Playing;
            },
            () => {
                Debug.LogError("Start Failed! WindowSaleVerifyComponent::StartWindow");
            }
        );
    }
    public void StartWindow(EquipWindowState est, Action action) {
        ewst = est;
        // The sale price fills argument {0} of the localized confirm string.
        int kakaku = scene.GetLocalDocuments().GetBaikyakuKakaku(est);
        var messages = LocalizedResourceLoader.LoadStringAsCSVKVTable("AppUI/String/baikyaku_confirm", HSDPlayerPrefs.GetSystemLanguage());
        var confMes = messages["confirm"];
        confMes = String.Format(confMes, kakaku);
        WindowMessage.text = confMes;
        // Only schedules loading, which initProc performs on the following OnPlayerUpdate; action
        // runs before the window is activated.
        lstate = LocalState.WaitForLoadAssets;
        action.Invoke();
        gameObject.SetActive(true);
    }

    protected override void OnPlayerUpdate() {
        base.OnPlayerUpdate();
        switch ( lstate ) {
            case LocalState.WaitForLoadAssets:
                initProc();
                break;
        }
    }
    /// <summary>
    /// Releases the icon bundles, then plays the animation in reverse from the end frame; on
    /// finishing, the handler clears itself, hides the window and raises OnCloseAnimationFinished.
    /// </summary>
    void CloseWindow() {
        decrSelectedEquipsRefCount();
        WindowMessage.gameObject.SetActive(false);
        MainWindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
        MainWindowSprite.PlayCount = 1;
        MainWindowSprite.AnimFrame = MainWindowSprite.EndFrame;
        MainWindowSprite.AnimationFinished = sss => {
            MainWindowSprite.AnimationFinished = s => {};
            gameObject.SetActive(false);
            OnCloseAnimationFinished();
        };
        MainWindowSprite.Play();
    }

    void decrSelectedEquipsRefCount() {
        scene.DecrRefCountByABPathes(abPathes);
    }

    /// <summary>
    /// Checks parts in order and returns true on the first hit. Item slots only log their name, and
    /// close and sell start their button sequences; false means no part was hit.
    /// </summary>
    public bool MouseProc(Vector3 v) {
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item01") ) {
            print("icon_item01");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item02") ) {
            print("icon_item02");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item03") ) {
            print("icon_item03");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item04") ) {
            print("icon_item04");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item05") ) {
            print("icon_item05");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item06") ) {
            print("icon_item06");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item07") ) {
            print("icon_item07");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item08") ) {
            print("icon_item08");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item09") ) {
            print("icon_item09");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "icon_item10") ) {
            print("icon_item10");
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "bt_close") ) {
            closeProcess();
            return true;
        }
        if ( MainWindowSprite.CheckPointForInput(v, "bt_sell") ) {
            // OnExecuteClicked and CloseWindow run only after the blink completes, so the execute
            // callback fires before the close animation starts.
            LssProc.BlinkSprite(MainWindowSprite, this, "bt_sell", false, () => {
                print("bt_sell");
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE05);
                OnExecuteClicked();
                CloseWindow();
            });
            return true;
        }
        return false;
    }

    public void BackKeyProcess() {
        closeProcess();
    }

    void closeProcess() {
        // The back key and the close button share this path: blink, close sound, OnCloseClicked,
        // then the closing animation.
        LssProc.BlinkSprite(MainWindowSprite, this, "bt_close_on", false, () => {
            print("bt_close");
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
            OnCloseClicked();
            CloseWindow();
        });
    }
}
