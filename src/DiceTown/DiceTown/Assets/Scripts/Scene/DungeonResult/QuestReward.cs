/// <summary>
/// A sub-state that waits for a click accepted by the reward dialog's mouse handler, or for the
/// back key. It then blinks the close button and closes the dialog. It hides the fader and returns
/// to the calling state, with IsPlaying false until the close has finished.
/// </summary>
public class QuestReward : DungeonResultStateBase
{
    public QuestReward() : base() { }
    public override void OnEnter()
    {
        base.OnEnter();
    }

    public override void OnFrame()
    {
        if (InputExt.MouseProcessIfDown(UnityEngine.Camera.main, Target.RewardDetail.MouseProc) || InputExt.IfBackKeyProcess())
        {
            IsPlaying = false;
            LssProc.BlinkSprite(Target.RewardDetail.MainWindowSprite, Target, "bt_close_on", false, () =>
            {
                Target.RewardDetail.CloseWindow(() =>
                {
                    LocalMonoExt.SetGameObjectActive(Target.Fader,false);
                    ReturnSub();
                    IsPlaying = true;
                });
            });
        }
    }
}
