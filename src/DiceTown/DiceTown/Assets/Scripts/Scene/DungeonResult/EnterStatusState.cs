/*
 * Starts the status component, which makes the ability window's added values visible when it calls
 * back, and moves to AwakeSkill after a fixed delay that input cannot shorten.
 */
using UnityEngine;

public class EnterStatusState : DungeonResultStateBase
{
    private const int TotalFrames = 60;
    private int CurrentFrame;

    public EnterStatusState() : base() { }
    public override void OnEnter()
    {
        base.OnEnter();
	  	Target.CallStatusComponent(()=>
	  	{
            Target.WindowResultAbility.SetAddVisible();
        });
        CurrentFrame = 0;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        // The check comes before the increment, so the counter reaches 61 on the 61st call and the
        // move happens on the 62nd.
        if (CurrentFrame > TotalFrames)
        {
      		Next(DungeonResultSceneStates.AwakeSkill);
            return;
        }

        CurrentFrame++;
    }
}
