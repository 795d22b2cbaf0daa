/*
 * Runs a tutorial step that repeats until the player guards. It spawns an enemy ahead of the main
 * character, waits for the enemies to be cleared, shows a guide window and spawns again. A guard
 * event starts a ten-frame countdown. After the countdown it records the skip flag in the session
 * store, releases its end-stop lock and unregisters as listener and frame action. Init must run
 * before the first frame.
 */
using UnityEngine;

public class TutorialGuardJudgement : EventObject, MovingCharEvents
{
    private int waitCount;
    public Monsters.MonsterImplEntry me;
    public StageEventEntry Orig;
    private LocalState state;
    private int stopId;

    public TutorialGuardJudgement()
    {
    }

    public void OnBeatedBySpecialAction(MovingChara mc, EnemyScript es)
    {
    }

    /// <summary>
    /// A guard can arrive in any state and overrides it. The count restarts from 10 each time, so a
    /// repeated guard restarts the countdown.
    /// </summary>
    public void OnCharaGuarded(MovingChara mc, EnemyScript es)
    {
        this.state = LocalState.WaitForClear;
        this.waitCount = 10;
    }

    public void Init()
    {
        this.state = LocalState.Init;
        // The lock id is kept so WaitForClear releases exactly this lock.
        this.stopId = theStage.endStopFlags.SetLock();
    }

    public override void OnFrame()
    {
        switch (this.state)
        {
            case LocalState.Init:
                this.state = LocalState.SpawnEnemy;
                break;

            case LocalState.ShowGuide:
                this.state = LocalState.None;
                // State stays None while the window is shown, so no enemy spawns until the
                // window's callback sets SpawnEnemy.
                theStage.PlayWindow04(this.Orig.origEnt.ExtParam3, delegate {
                    this.state = LocalState.SpawnEnemy;
                });
                break;

            case LocalState.SpawnEnemy:
                // Spawns 480 units to the right of the main character's current x.
                theStage.CreateEnemy(this.me, theStage.MainChara.transform.position.x + 480f);
                this.state = LocalState.Wait;
                break;

            case LocalState.Wait:
                if (theStage.AreEnemiesCleared)
                {
                    this.state = LocalState.ShowGuide;
                }
                break;

            case LocalState.WaitForClear:
                // Decrementing before the test means the release happens on the tenth frame after
                // the guard.
                this.waitCount--;
                if (this.waitCount <= 0)
                {
                    HSDLocalScene.SetGameSessionStore(ClearEnemyJudgement.SKIP_SESSION_KEY, true);
                    theStage.endStopFlags.ReleaseLock(this.stopId);
                    theStage.MainChara.UnregisterEventListener(this);
                    theStage.UnregisterActionInFrame(this);
                    this.state = LocalState.None;
                }
                break;
        }
    }

    private enum LocalState
    {
        None,
        Init,
        ShowGuide,
        SpawnEnemy,
        Wait,
        WaitForClear
    }
}
