/*
 * Runs a tutorial step that repeats until an enemy is beaten by a special action. It takes an
 * end-stop lock on its first frame, spawns the entry's enemy ahead of the main character, and
 * waits for the enemies to be cleared. If IsSAFinished is still false, a guide window is shown and
 * the enemy respawns. Otherwise the lock is released and the listener and frame registrations are
 * removed.
 */
using UnityEngine;

public class TutorialSAFinishJudgement : EventObject, MovingCharEvents
{
    /// <summary>
    /// Set by OnBeatedBySpecialAction and read only once enemies are cleared, so a special-action
    /// kill at any time during the wave counts.
    /// </summary>
    public bool IsSAFinished;
    public Monsters.MonsterImplEntry me;
    public StageEventEntry OringEntry;
    private LocalState state = LocalState.Init;
    private int stopId;

    public void OnBeatedBySpecialAction(MovingChara mc, EnemyScript es)
    {
        this.IsSAFinished = true;
    }

    public void OnCharaGuarded(MovingChara mc, EnemyScript es)
    {
    }

    public override void OnFrame()
    {
        switch (this.state)
        {
            case LocalState.Init:
                // The lock is taken on the first frame, so no separate Init call is needed.
                this.stopId = theStage.endStopFlags.SetLock();
                this.state = LocalState.SpawnEnemy;
                break;

            case LocalState.ShowGuide:
                this.state = LocalState.None;
                theStage.PlayWindow04(this.OringEntry.origEnt.ExtParam3, delegate {
                    this.state = LocalState.SpawnEnemy;
                });
                break;

            case LocalState.SpawnEnemy:
                // The spawn goes through the entry's own OnEnemyCreated, 480 units to the right of
                // the main character.
                this.OringEntry.OnEnemyCreated(theStage, theStage.MainChara.transform.position.x + 480f);
                this.state = LocalState.Wait;
                break;

            case LocalState.Wait:
                if (theStage.AreEnemiesCleared)
                {
                    if (!this.IsSAFinished)
                    {
                        this.state = LocalState.ShowGuide;
                    }
                    else
                    {
                        theStage.endStopFlags.ReleaseLock(this.stopId);
                        theStage.MainChara.UnregisterEventListener(this);
                        theStage.UnregisterActionInFrame(this);
                    }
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
        Wait
    }
}
