/*
 * Shows, one at a time, an effect for each awake skill that rose in this result, then waits for
 * input and moves to Wait2. OnEnter reads the grown entries from the main game data and keeps an
 * enumerator over their keys. In Start, each step advances that enumerator and looks up the
 * skill's entry for its new level. It loads the skill icon from Resources and starts the scene's
 * effect. The effect's callback moves to WaitForUserInput, and input there returns to Start for
 * the next key. Once the keys run out, the state is Terminated and one more input leaves.
 */
using UnityEngine;
using System.Collections.Generic;

public class AwakeSkillStatusState : DungeonResultStateBase
{
    private const int TotalFrames = 60;
    private int CurrentFrame;

    /// <summary>
    /// Maps each skill key to the index into that skill's Entries for its new level.
    /// </summary>
    private Dictionary<int, int> p;
    /// <summary>
    /// The enumerator is a struct stored in a field, so each MoveNext advances the stored copy and
    /// the position carries over between frames.
    /// </summary>
    private Dictionary<int, int>.KeyCollection.Enumerator poweruppedKey;
    private enum LocalState { None, Start, WaitForUserInput, Terminated };
    private LocalState lState;

    public AwakeSkillStatusState() : base() { }

    public override void OnEnter()
    {
        base.OnEnter();
        var growExp = Target.GetMainGameData().GrowForResult;
        p = growExp.GetPoweruppedAwakeEntries();
        poweruppedKey = p.Keys.GetEnumerator();
        CurrentFrame = 0;
        lState = LocalState.Start;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        switch (lState)
        {
            case LocalState.Start:
                if (!poweruppedKey.MoveNext())
                {
                    lState = LocalState.Terminated;
                }
                else
                {
                    var current_up = p[poweruppedKey.Current];
                    var s = AwakeSkillMaster.GetSkillEntry(poweruppedKey.Current).Entries[current_up];
                    var iconpath = PassiveSkillIcons.GetIconPath(poweruppedKey.Current);
    
                    var tex = Resources.Load<Texture2D>(iconpath);
                    Target.CallAwakeSkillEffect(AwakeSkillMaster.GetSkillEntry(poweruppedKey.Current).AwakeSkillName,s.Description,tex,() => {
    		            lState = LocalState.WaitForUserInput;
                    });
                    // None does nothing each frame, so the state sits idle until the effect
                    // callback sets WaitForUserInput.
                    lState = LocalState.None;
                }

                break;
            case LocalState.WaitForUserInput:
                if (InputExt.InputAnyFirstDown())
                {
                    lState = LocalState.Start;
                }
                break;
            case LocalState.Terminated:
                if (InputExt.InputAnyFirstDown())
                {
                    Next(DungeonResultSceneStates.Wait2);
                }
                break;
        }
    }
}
