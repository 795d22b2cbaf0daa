/*
 * A sub-state for one newly obtained treasure. OnEnter shows that item's detail window and plays
 * the get-item effect forward, setting IsPlaying true when the effect finishes. On input, OnFrame
 * hides the detail, plays the same effect in reverse and returns to the calling state when that
 * reverse playback ends.
 */
using UnityEngine;

public class NewTreasuresState : DungeonResultStateBase
{
    private int n;

    public NewTreasuresState() : base() { }
    public override void OnEnter()
    {
        base.OnEnter();
        // Arguments must be the boxed int index that OpeningTreasuresState passes to GoSub. It
        // indexes both NewItems and NewItemsValues.
        n = (int)Arguments;
        IsPlaying = false;

        Target.WindwEquipItemDetail.gameObject.SetActive(true);
        Target.WindwEquipItemDetail.SetTreasureData(Target.NewItems[n], Target.NewItemsValues[n]);
        LssProc.SetGameObjectActive(Target.UIForClearStage.GetNewItemEffectSprite, true);
        Target.UIForClearStage.GetNewItemEffectSprite.PlayDirection = SsAnimePlayDirection.Forward;
        LssProc.PlayOnce(Target.UIForClearStage.GetNewItemEffectSprite, () => { IsPlaying = true; });

    }

    public override void OnFrame()
    {
        base.OnFrame();
        if (InputExt.InputAnyFirstDown())
        {
            IsPlaying = false;
            Target.WindwEquipItemDetail.gameObject.SetActive(false);
            Target.UIForClearStage.GetNewItemEffectSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            // The finish handler is replaced here so that ReturnSub runs only after the reverse
            // playback, not when the forward playback ends.
            Target.UIForClearStage.GetNewItemEffectSprite.AnimationFinished = (sss) => { ReturnSub(); };
            Target.UIForClearStage.GetNewItemEffectSprite.Play();
        }
    }
}
