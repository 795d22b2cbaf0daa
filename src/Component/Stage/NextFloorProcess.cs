/*
 * Drives the steps after a floor is cleared, one step per frame through a small state machine. It
 * stops and banks the dungeon timer and plays the clear animation, which is skipped in a shuren
 * dungeon. It then asks NextFloorComponent for the next floor object and waits for the completion
 * callback. Only after that does it save HP and the cleared floor and hand the stage to
 * floor-ending input. On floors 1 and 2, while stage 1 is uncleared, a skit plays first and the
 * same saving runs when the skit ends.
 */
using UnityEngine;


public class NextFloorProcess : EventObject
{
    /// <summary>
    /// None has no branch, and once WaitSelectDoor is reached no branch here acts on it. In those
    /// states, and while ClearingAnime waits, only callbacks move the process on.
    /// </summary>
    enum LocalState
    {
        None,
        Begin,
        SlowMoving,
        MoveToNextDoor,
        WaitSelectDoor,
        ToNextStage,
        ClearingAnime,
        ShurenChukei,       // 修練場
    };

    /// <summary>
    /// Frame counter, incremented at the top of every OnFrame and reset when a state wants to count
    /// from zero.
    /// </summary>
    int f = 0;
    string nextFloor;
    LocalState state;    
    /// <summary>
    /// Set true only by the OnNextFloorRequestFinished callback, which MoveToNextDoor polls.
    /// </summary>
    bool waitFlag;

    public NextFloorProcess(string next)
    {
        f = 0;
        nextFloor = next;
        state = LocalState.Begin;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        f++;

        if ( state == LocalState.Begin )
        {
            // ダンジョンのタイム計測を終了
            theStage.TimeWatch.Measure = false;
            theStage.UnregisterActionInFrame(theStage.TimeWatch);
            // The timer is banked before branching, so both clear paths add the same measured
            // frames to the main game data.
            theStage.GetMainGameData().AddElapsedTime(theStage.TimeWatch.MeasuredFrames);
            if (DungeonStage.IsShurenDungeon(theStage.GetLocalDocuments().CurrentTryingDungeonId)) 
            {
                state = LocalState.ShurenChukei;
            }
            else
            {
                state = LocalState.SlowMoving;
            }
            // Set to 44 because the next OnFrame increments f before SlowMoving checks it. That
            // makes f exactly 45 there and starts the clear animation on the very next frame.
            f = 45 - 1;
        }
        else if ( state == LocalState.SlowMoving )
        {       
            if ( f == 45 )
            {
                theStage.debugLayer.speedDen = 1;

                theStage.ClearStage.gameObject.SetActive(true);
                theStage.ClearStage.AnimFrame = 0;
                theStage.ClearStage.PlayCount = 1;
                // Runs when the one-shot clear animation ends. It does the same hand-off as the
                // ShurenChukei branch, then moves to MoveToNextDoor.
                theStage.ClearStage.AnimationFinished = (s)=>
                {
                    theStage.SerifProc.OnEndStage();
                    s.gameObject.SetActive(false);

                    theStage.ClearParticle.SetActive(false);
                    // Cleared before the request so MoveToNextDoor cannot continue until the new
                    // floor object has been reported finished.
                    waitFlag = false;
                    theStage.NextFloorComponent.OnNextFloorRequestFinished = ()=> {
                        LssProc.SetGameObjectActive(theStage.UIButtonForOpenRouteWindow, true);
                        waitFlag = true;
                        LocalMonoExt.SetGameObjectActive(theStage.UIForSpecialAttack, false);
                        theStage.AdCam.SetActive(true);
                        BCGoogleAds.ShowBanner();
                    };
                    theStage.NextFloorComponent.RequestForNextFloorObject();
                    state = LocalState.MoveToNextDoor;
                    f = 0;
                };
                theStage.ClearStage.Play();
                // Player input is locked as the animation starts, before the state becomes
                // ClearingAnime.
                theStage.MainChara.LockOperation();

                theStage.ClearParticle.SetActive(true);
                state = LocalState.ClearingAnime;
            }
        }
        else if ( state == LocalState.ClearingAnime )
        {
            // Each frame during the animation, the particle follows the "kira" part until the
            // finish callback hides it.
            theStage.ClearParticle.SetPosition2D(
                theStage.ClearStage.GetCenterOfPart("kira")
                );
        }
        else if ( state == LocalState.MoveToNextDoor )
        {
            if ( waitFlag )
            {
                var doc = theStage.GetLocalDocuments();
                // Both skit branches require stage 1 to be uncleared. Floor 1 plays skit801 and
                // floor 2 plays skit802; any other floor goes straight to the else branch.
                if ( doc.CurrentTryingFloorId == 1 && !doc.IsStageCleared(1) )
                {
                    // None keeps OnFrame idle while the skit runs, and PushEmptyState is balanced
                    // by PopState inside the callback.
                    state = LocalState.None;
                    theStage.PushEmptyState();
                    theStage.CreateSkitEventImmediate("skit801",()=> {
                        // LiveHP is truncated toward zero when saved, so 37.9 becomes 37.
                        theStage.GetLocalDocuments().GetCurrentChara().CurrentHP = (int)theStage.MainChara.LiveHP;
                        theStage.GetMainGameData().StoreClearedFloodId(theStage.GetLocalDocuments().CurrentTryingFloorId);
                        theStage.MainChara.SetWaitForNextStage();
                        theStage.Otomo.SetWaitForNextStage();
                        theStage.PopState();
                        theStage.DisableGameMainTouch();
                        state = LocalState.WaitSelectDoor;
                        theStage.SetStateWaitUserInputFloorEnding();
                    });
                }
                else if ( doc.CurrentTryingFloorId == 2 && !doc.IsStageCleared(1) )
                {
                    state = LocalState.None;
                    theStage.PushEmptyState();
                    theStage.CreateSkitEventImmediate("skit802",()=> {
                        theStage.GetLocalDocuments().GetCurrentChara().CurrentHP = (int)theStage.MainChara.LiveHP;
                        theStage.GetMainGameData().StoreClearedFloodId(theStage.GetLocalDocuments().CurrentTryingFloorId);
                        theStage.MainChara.SetWaitForNextStage();
                        theStage.Otomo.SetWaitForNextStage();
                        theStage.PopState();
                        theStage.DisableGameMainTouch();
                        state = LocalState.WaitSelectDoor;
                        theStage.SetStateWaitUserInputFloorEnding();
                    });
                }
                else
                {
                    // Same saving and hand-off as the skit callbacks, but with no pushed state to
                    // pop.
                    theStage.GetLocalDocuments().GetCurrentChara().CurrentHP = (int)theStage.MainChara.LiveHP;
                    theStage.GetMainGameData().StoreClearedFloodId(theStage.GetLocalDocuments().CurrentTryingFloorId);
                    theStage.MainChara.SetWaitForNextStage();
                    theStage.Otomo.SetWaitForNextStage();
                    theStage.DisableGameMainTouch();
                    state = LocalState.WaitSelectDoor;
                    theStage.SetStateWaitUserInputFloorEnding();
                }
            }
        }
        else if ( state == LocalState.ShurenChukei)
        {
            // Shuren dungeons skip the clear animation and perform the hand-off straight away.
            theStage.SerifProc.OnEndStage();

            theStage.ClearParticle.SetActive(false);
            waitFlag = false;
            theStage.NextFloorComponent.OnNextFloorRequestFinished = ()=> {
                LssProc.SetGameObjectActive(theStage.UIButtonForOpenRouteWindow, true);
                waitFlag = true;
                LocalMonoExt.SetGameObjectActive(theStage.UIForSpecialAttack, false);
                theStage.AdCam.SetActive(true);
                BCGoogleAds.ShowBanner();
            };
            theStage.NextFloorComponent.RequestForNextFloorObject();
            state = LocalState.MoveToNextDoor;
            f = 0;
        }
    }
}
