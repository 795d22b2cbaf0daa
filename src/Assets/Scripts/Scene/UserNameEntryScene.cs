/*
 * Runs first-launch setup and nickname entry. When no UUID is stored, awake registers a new
 * account: activation first, then password OAuth, saving the credentials and tokens to
 * PlayerPrefs. When a UUID exists, it loads the saved token and skips to the waiting scene if a
 * nickname was entered before. Otherwise the scene fades in an input dialog. An empty name shows a
 * notice window, a non-empty one asks for confirmation, and confirming saves the name and moves
 * on. A state value decides which dialog receives back-key and tap input each frame.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class UserNameEntryScene : HSDLocalScene {
    public const string GSK_CreateNewUser = "CreateNewUser";

    public UserTextInputDialogRoot InputDialog;
    public UICanvasFader UIFader;
    public CommonFader Fader;
    public Window02Component Window02;
    public Window01Component Window01;

    LocalState state = LocalState.None;

    protected override void OnAwake () {
        base.OnAwake();

        state = LocalState.None;

        // Any launch before IsNotNewUser is set to 1 marks this session as creating a new user.
        if ( PlayerPrefs.GetInt("IsNotNewUser", 0) != 1) {
            SetGameSessionStore(GSK_CreateNewUser);
        }

        // An empty stored UUID means this device was never activated.
        if (PlayerPrefs.GetString(BCPPKeys.UUID, string.Empty).CompareTo(string.Empty) == 0){
            var act = new HCActivation();
            // The OAuth call starts only after activation succeeds, because it needs the returned
            // uuid and secret. Failures open the error scene with sub-scene code 3 for activation
            // and 2 for OAuth. Name entry starts in OnStart regardless of these calls.
            act.CallActivation(this,
                HoneycombEnv.AuthBasic, 
                HoneycombEnv.ClientId, 
                HoneycombEnv.UserAgent, 
                HoneycombEnv.AlterMode,
                (ActivationResult info, Dictionary<string, string> header) => {
                    PlayerPrefs.SetString(BCPPKeys.UUID, info.user.uuid);
                    PlayerPrefs.SetString(BCPPKeys.Secret, info.user.secret);
                    PlayerPrefs.SetString(BCPPKeys.ContactId, info.user.contact_id);
                    HoneycombEnv.CurrentActivationResultInfo = info;

                    var oa = new HCOauth();
                    oa.CallOauth(this,
                        HoneycombEnv.AuthBasic, 
                        "password", 
                        info.user.uuid, 
                        info.user.secret, 
                        (OauthResult info2, Dictionary<string, string> header2) => {
                        HoneycombEnv.CurrentAccessToken = new AccessToken();
                        HoneycombEnv.CurrentAccessToken.accessToken = info2.access_token;
                        HoneycombEnv.CurrentAccessToken.refreshToken = info2.refresh_token;
                        PlayerPrefs.SetString(BCPPKeys.AccessToken, info2.access_token);
                        PlayerPrefs.SetString(BCPPKeys.RefreshToken, info2.refresh_token);
                        PlayerPrefs.Save();
                    }, 
                        (string err) => {
                        GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2), err);
                    });
                }, 
                (string er) => {
                    GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3), er);
                });
        }else{ //We got a UUID!
            HoneycombEnv.LoadCurrentAccessToken();

            // A saved name or a set NickNameEntryFlow means entry was already done, so the name
            // screen is skipped.
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString(BCPPKeys.UserInputName, string.Empty)) ||
                PlayerPrefs.GetInt(BCPPKeys.NickNameEntryFlow, 0) != 0) {
                WaitingScene.LoadWaitSceneForTitleWithInitMode();
            }
        }
    }

    /// <summary>
    /// Wires the OK handler before opening the dialog, so the handler is in place by the time input
    /// is accepted.
    /// </summary>
    void startFadeIn() {
        UIFader.PlayFadeIn(() => {
            InputDialog.OnOKPressed = () => {
                // An empty name hides the input and shows Window02. Closing it undoes the
                // half-black pushed when it opened and returns to input.
                if (string.IsNullOrEmpty(InputDialog.UserInput.text)) {
                    state = LocalState.None;

                    Window02.OnWindowClosed = () => {
                        Fader.PopPlayHalfBlack();
                        state = LocalState.WaitngForUserInput;
                        InputDialog.CanvasRoot.gameObject.SetActive(true);
                    };

                    InputDialog.CanvasRoot.gameObject.SetActive(false);
                    Window02.SetActiveAndStart("ニックネームを\n入力してください。", () => {
                        Fader.PushPlayHalfBlack(-80f);
                        state = LocalState.Window02Active;
                    });

                    return;
                }
                // A non-empty name hides the input and asks Window01 to confirm the entered text.
                state = LocalState.None;
                InputDialog.CanvasRoot.gameObject.SetActive(false);
                // Confirming stores the name in the document and in PlayerPrefs and sets
                // NickNameEntryFlow so later launches skip this screen. After the dialog closes,
                // it marks the session and loads the waiting scene.
                Window01.OnSubmitted = () => {
                    HSDLocalScene.doc.UserName = InputDialog.UserInput.text;
                    PlayerPrefs.SetString(BCPPKeys.UserInputName, InputDialog.UserInput.text);
                    PlayerPrefs.SetInt(BCPPKeys.NickNameEntryFlow, 1);
                    PlayerPrefs.Save();

                    InputDialog.CloseDialog(() => {
                        SetGameSessionStore(GSK_CreateNewUser);
                        WaitingScene.LoadWaitSceneForTitleWithInitMode();
                    });
                };

                // Cancelling the confirmation brings back the input field without clearing its
                // text.
                Window01.OnCanceled = () => {
                    InputDialog.CanvasRoot.gameObject.SetActive(true);
                    state = LocalState.WaitngForUserInput;
                };

                Window01.SetActiveAndStart(
                    String.Format("{0}でよろしいですか？", InputDialog.UserInput.text),
                    () => {
                        // Window01 input is routed under Window03Active.
                        state = LocalState.Window03Active;
                    }
                );
            };
            
            // Input handling starts only after the open animation calls back and sets
            // WaitngForUserInput.
            InputDialog.OpenDialog("ニックネームを入力してください（絵文字不可）\n※個人情報につながる物は避けてください", () => {
                Fader.PlayHalfBlack(150f);
                state = LocalState.WaitngForUserInput;
            });
        });
    }

    protected override void OnStart () {
        base.OnStart();

        Window02.SetGameObjectActive(false);
        Window01.SetGameObjectActive(false);

        // Starts fully black so the fade-in in startFadeIn reveals the scene.
        UIFader.SetFullBlack();
        startFadeIn();
    }

    protected override void OnPlayerUpdate () {
        base.OnPlayerUpdate();

        // Only the window named by state gets input; in None, during transitions, taps and the
        // back key are ignored. A back-key press replaces the tap check for that frame.
        switch (state) {
            case LocalState.WaitngForUserInput: {
                if (InputExt.IfBackKeyProcess()) {
                    InputDialog.BackKeyProcess();
                    break;
                }

                InputExt.MouseProcessIfDown(Camera.main, InputDialog.MouseProc);
                break;
            }
            case LocalState.Window02Active: {
                if (InputExt.IfBackKeyProcess()) {
                    Window02.BackKeyProcess();
                    break;
                }

                InputExt.MouseProcessIfDown(Camera.main, Window02.MouseProc);
            }
                    break;
            case LocalState.Window03Active: {
                if (InputExt.IfBackKeyProcess()) {
                    Window01.BackKeyProcess();
                    break;
                }
                InputExt.MouseProcessIfDown(Camera.main, Window01.MouseProc);
            }
                    break;
        }
    }

    /// <summary>
    /// Hands each object in create_models to the reader for the first key it has, checked in the
    /// order below; objects with none of these keys are skipped.
    /// </summary>
    static void ParseInitialJson(HSDLocalDocuments doc, JsonData src) {
        var arr = src["create_models"];
        for (int i = 0; i < arr.Count; i++) {
            JsonData obj = arr[i];
            if (obj.ContainsKey("bc_user_equip")) {
                doc.ReadEquipInfo(obj);
            } else if (obj.ContainsKey("chara_id")) {
                doc.ReadCharInfo(obj);
            } else if (obj.ContainsKey("mahouseki") ) {
                doc.ReadUserStockInfo(obj);
            } else if (obj.ContainsKey("user_name")) {
                doc.ReadBasicInfo(obj);
			} else if (obj.ContainsKey("basic_item")) {
				doc.ReadItemInfo(obj);
			}
        }
    }

    enum LocalState {
        None,
        WaitngForUserInput,
        Window02Active,
        Window03Active,
    }
}
