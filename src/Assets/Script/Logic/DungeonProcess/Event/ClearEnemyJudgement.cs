/*
 * Watches each frame for the current wave to be cleared, or for a skip request in the session
 * store. Either one sets switchFlag on the given queue and unregisters this object; the skip key
 * is reset to false so it takes effect only once.
 */
using UnityEngine;

public class ClearEnemyJudgement : EventObject
{
	private StageEventQueue queue;
	private string switchFlag;

	public static readonly string SKIP_SESSION_KEY = "ForceSkipClearEnemyJudgement";
	public void SetParameters(StageEventQueue q, string flag)
	{
		this.queue = q;
		this.switchFlag = flag;
	}
	public override void OnFrame()
	{
		if(theStage.CheckGameSessionStoreA(SKIP_SESSION_KEY)) {
			HSDLocalScene.SetGameSessionStore(SKIP_SESSION_KEY, false);
			this.queue.SetFlag(this.switchFlag);
			this.theStage.UnregisterActionInFrame(this);
			return;
		}

		if (theStage.IsWaveCleared())
		{
			this.queue.SetFlag(this.switchFlag);
			this.theStage.UnregisterActionInFrame(this);
		}
	}
}
