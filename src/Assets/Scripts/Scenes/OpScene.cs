/*
 * Plays an opening sequence as a per-frame state machine. OnStart downloads two asset bundles, and
 * its callback loads their textures and enters Initial. Each page shows a background, on later
 * pages an overlapping foreground, then its text animations. Each text plays in, waits up to five
 * seconds or a tap, plays out, waits up to two seconds or a tap, and then advances. When a page's
 * texts run out, the background reverses for the next page. After the second page, the foreground
 * plays out and OnSceneFinished runs once. States that start an animation set None, so nothing
 * runs until the completion callback picks the next state.
 */
using System;
using UnityEngine;

public class OpSceneScript : HSDLocalScene
{
    //---------------------------------------------------------------------------------------
    private enum LocalState
    {
        EnterOverraped,
        WaitForInputText2Sec, LeaveText,
        WaitForInputText5Sec,
        LeaveBG,
        WaitForInput,
        EnterText,
        None,
        Initial
    }

    public LocalAnchorPoints Anchors;

    public CommonFader Fader;
    public UICanvasFader UIFader;

    public SsAnimation[] Phase01Texts;
    public SsAnimation[] Phase02Texts;
    public SsAnimation[] TelvoTro;

    public SsSprite TheBG, Text, TheFG;

    /// <summary>
    /// Built in OnAwake from the two phase arrays; textPage selects the array and textPoint the
    /// animation inside it.
    /// </summary>
    public SsAnimation[][] FullText;

    /// <summary>
    /// Filled in the download callback; index 0 and index 1 belong to background pages 0 and 1.
    /// </summary>
    Texture2D[] textures;
    int textPage;
    int textPoint;
    /// <summary>
    /// Advances together with textPage and indexes both TelvoTro and textures; reaching 2 ends the
    /// sequence.
    /// </summary>
    int BGPage;

    /// <summary>
    /// Static end callback. It is cleared before it is called, so it runs once.
    /// </summary>
    public static Action OnSceneFinished;

    private LocalState state;
    /// <summary>
    /// Counts frames, so 5 * 60 and 2 * 60 match five and two seconds only at 60 frames per second.
    /// </summary>
    private int waitCounter;

    //---------------------------------------------------------------------------------------
    protected override void OnAwake()
    {
        base.OnAwake();
        FullText = new SsAnimation[2][] { Phase01Texts, Phase02Texts };
    }

    //---------------------------------------------------------------------------------------
    protected override void OnStart()
    {
        base.OnStart();
        // When no caller has set the callback, the default loads the wait scene for the debug
        // menu.
        if (OnSceneFinished == null)
        {
            OnSceneFinished = () =>
            {
                WaitingScene.TryLoadWaitSceneForDebugMenu();
            };
        }
        LssProc.SetRendererEnable(TheBG, false);
        LssProc.SetRendererEnable(Text, false);
        LssProc.SetGameObjectActive(TheFG, false);
        BGPage = textPage = textPoint = 0;

        LocalMonoExt.SetGameObjectActive(Fader, false);

        LocalMonoExt.SetGameObjectActive(UIFader, false);

        InitReserveLoading();
        AddReserveLoadingAssetBundle(OpImages.AssetBundlePath(1));
        AddReserveLoadingAssetBundle(OpImages.AssetBundlePath(2));
        // The callback gives the foreground TelvoTro[2] with the second texture and starts the
        // sequence by entering Initial.
        StartReservedDownload(() =>
            {
                textures = new Texture2D[2];
                textures[0] = LoadDownloadedAssetAsTexture(OpImages.AssetBundlePath(1)) as Texture2D;
                textures[1] = LoadDownloadedAssetAsTexture(OpImages.AssetBundlePath(2)) as Texture2D;

                TheFG.Animation = TelvoTro[2];
                TheFG.SetTextureToAllMaterial(textures[1]);
                state = LocalState.Initial;
            });
        state = LocalState.None;
    }

    //---------------------------------------------------------------------------------------
    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        switch (state)
        {
            // Rewinds the background, gives TelvoTro[BGPage] its texture and plays it once. Page 0
            // goes straight to text; later pages first play the foreground.
            case LocalState.Initial:

                LocalMonoExt.SetGameObjectActive(Fader, false);
                LocalMonoExt.SetGameObjectActive(UIFader, false);
                LssProc.SetRendererEnable(TheBG, true);
                TheBG.AnimFrame = 0;
                TheBG.EndFrame = TelvoTro[BGPage].EndFrame;
                TelvoTro[BGPage].ReplaceTexture(textures[BGPage]);
                TheBG.Animation = TelvoTro[BGPage];
                LssProc.PlayOnceForward(TheBG, () =>
                {
                    if (BGPage == 0)
                    {
                        state = LocalState.EnterText;
                    }
                    else
                    {
                        state = LocalState.EnterOverraped;
                    }
                });
                // Stops this case from repeating on the next frame; the completion callback
                // selects the next state.
                state = LocalState.None;
                break;
            case LocalState.EnterOverraped:
                state = LocalState.None;
                LssProc.SetGameObjectActive(TheFG, true);
                LssProc.PlayOnceForward(TheFG, 60, () =>
                {
                    state = LocalState.EnterText;
                });

                break;
            case LocalState.EnterText:

                LssProc.SetRendererEnable(Text, true);
                // Text takes the current background texture, which works because textPage and
                // BGPage always advance together.
                FullText[textPage][textPoint].ReplaceTexture(textures[BGPage]);
                Text.Animation = FullText[textPage][textPoint];
                LssProc.PlayOnceForward(Text, 60, () =>
                {
                    waitCounter = 0;
                    // Pauses the text and resets the counter before the five-second wait.
                    Text.Pause();
                    state = LocalState.WaitForInputText5Sec;
                });
                state = LocalState.None;
                break;
            case LocalState.WaitForInputText5Sec:
                waitCounter++;
                // Example: on frame 301 the text leaves even without any input.
                if (waitCounter > 5 * 60)
                {
                    state = LocalState.LeaveText;
                }
                else if (InputExt.InputAnyFirstDown())
                {
                    state = LocalState.LeaveText;
                }
                break;

            case LocalState.LeaveText:
                // Completion resets waitCounter for the two-second wait.
                LssProc.PlayOnce(Text, 60, Text.Animation.EndFrame, () =>
                {
                    waitCounter = 0;
                    state = LocalState.WaitForInputText2Sec;
                });
                state = LocalState.None;
                break;

            case LocalState.WaitForInputText2Sec:
                waitCounter++;
                // The empty branch keeps waiting; after 120 frames, or on a tap, the text index
                // advances.
                if (waitCounter <= 2 * 60 && !InputExt.InputAnyFirstDown())
                {

                }
                else
                {
                    textPoint++;
                    // Example: with three Phase01 texts, textPoint reaching 3 resets it to 0 and
                    // moves textPage and BGPage to 1.
                    if (textPoint >= FullText[textPage].Length)
                    {
                        textPoint = 0;
                        textPage++;
                        BGPage++;
                        state = LocalState.LeaveBG;
                    }
                    else
                    {
                        state = LocalState.EnterText;
                    }
                }
                break;

            case LocalState.LeaveBG:

                // At BGPage 1 the background reverses and Initial starts page two. At BGPage 2 the
                // foreground plays out and the sequence ends.
                if (BGPage < 2)
                {
                    LssProc.PlayOnceReverse(TheBG, () =>
                    {
                        state = LocalState.Initial;
                    });
                }
                else
                {
                    LssProc.PlayOnce(TheFG, 60, TheFG.Animation.EndFrame, () =>
                    {
                        // Cleared before the call, so a second completion does nothing and a later
                        // OnStart installs the default again.
                        Action tmp = OnSceneFinished;
                        OnSceneFinished = null;
                        tmp();
                    });
                }
                state = LocalState.None;
                break;

            case LocalState.WaitForInput:
                if (!InputExt.InputAnyFirstDown())
                {
                    break;
                }
                LssProc.PlayOnceReverse(Text, () =>
                {
                    textPoint++;
                    if (textPoint >= FullText[textPage].Length)
                    {
                        textPoint = 0;
                        BGPage++;
                        textPage++;
                        state = LocalState.LeaveBG;
                    }
                    else
                    {
                        state = LocalState.EnterText;
                    }
                });
                state = LocalState.None;
                break;
        }
    }
}
