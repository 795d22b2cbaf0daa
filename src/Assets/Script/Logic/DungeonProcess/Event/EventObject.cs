/*
 * Base types for per-frame stage events, plus small tutorial and demo steps. EventObject and
 * TutorialObject both hold the stage and an overridable OnFrame, and differ only in Priority (1
 * versus 5). Subclasses act in OnFrame and most remove themselves through UnregisterActionInFrame
 * when done; several wait for IsPlaying before starting. JustGuardDemo pauses the stage near a
 * target and forces a just guard on the next input. ImageWindow holds an end-stop lock until its
 * window callback fires.
 */
using UnityEngine;

public class EventObject : StageObject, FrameAction
{
	protected StageDemoMaster _theStage;
	public StageDemoMaster theStage {
		get { return _theStage; }
		set { _theStage = value; }
	}

	public virtual void OnFrame()
	{
	}

	public virtual int Priority { get { return 1; } }
}

public class TutorialObject : StageObject, FrameAction
{
	protected StageDemoMaster _theStage;
	public StageDemoMaster theStage {
		get { return _theStage; }
		set { _theStage = value; }
	}

	public virtual void OnFrame()
	{
	}

	public virtual int Priority { get { return 5; } }
}
public class TutorialMessageIn : TutorialObject
{
	public string Resource;

	private LocalState state;

	public TutorialMessageIn()
	{
		// Starts in Play so the message plays on the first frame the stage is playing, then moves
		// to None.
		this.state = LocalState.Play;
	}

	public override void OnFrame()
	{
		base.OnFrame();
		if (!theStage.IsPlaying()) return;

		switch (this.state)
		{
			case LocalState.None:
				break;
			case LocalState.Play:
				var anim = theStage.workTutorialMaster.GetAnimation(Resource);
				LssProc.SetGameObjectActive(theStage.WorkTutorialMessage, true);
				LssProc.SetAnimeSafety(theStage.WorkTutorialMessage, anim);
				// PlayCount 1 plays the message once, whereas the guide variant sets 0.
				theStage.WorkTutorialMessage.PlayCount = 1;
				theStage.WorkTutorialMessage.Play();
				this.theStage.UnregisterActionInFrame(this);
				this.state = LocalState.None;
				break;
		}
	}

	private enum LocalState
	{
		None,
		Play,
	}

}

public class TutorialGuideIn : TutorialObject
{
	public string Resource;

	private LocalState state;

	public TutorialGuideIn()
	{
		this.state = LocalState.Play;
	}

	public override void OnFrame()
	{
		base.OnFrame();
		if (!theStage.IsPlaying()) return;

		switch (this.state)
		{
			case LocalState.None:
				break;
			case LocalState.Play:
				var anim = theStage.workTutorialMaster.GetAnimation(Resource);
				LssProc.SetGameObjectActive(theStage.WorkTutorialGuide, true);
				LssProc.SetAnimeSafety(theStage.WorkTutorialGuide, anim);
				theStage.WorkTutorialGuide.PlayCount = 0;
				theStage.WorkTutorialGuide.Play();
				this.theStage.UnregisterActionInFrame(this);
				this.state = LocalState.None;
				break;
		}
	}

	private enum LocalState
	{
		None,
		Play,
	}

}

public class TutorialMessageOut : TutorialObject
{
	public override void OnFrame()
	{
		base.OnFrame();
		// Hides the message on its first frame and unregisters at once, without waiting for
		// IsPlaying.
		LssProc.SetGameObjectActive(theStage.WorkTutorialMessage, false);
		this.theStage.UnregisterActionInFrame(this);
	}
}
public class TutorialGuideOut : TutorialObject
{
	public override void OnFrame()
	{
		base.OnFrame();
		LssProc.SetGameObjectActive(theStage.WorkTutorialGuide, false);
		this.theStage.UnregisterActionInFrame(this);
	}
}

public class JustGuardDemo : EventObject
{
	private LocalState state;

	public JustGuardDemo()
	{
		this.state = LocalState.LockAll;
	}

	public EnemyScript Target { get; set; }
    public override void OnFrame()
    {
        base.OnFrame();
        switch (this.state)
        {
            // Lasts one frame: it enables guard input and forces walking, then waits for the
            // target.
            case LocalState.LockAll:
                this.theStage.SetGuardInput(true);
                this.theStage.MainChara.ForceSetWalking();
                this.state = LocalState.WaitForTarget;
                break;
            case LocalState.WaitForTarget:
                // Target must be set before the first WaitForTarget frame; the pause triggers once
                // the distance drops below 40.
                if (Target.GetDistanceToChar() < 40)
                {
                    this.theStage.SetPausing();
                    SsAnimation anim = theStage.workTutorialMaster.GetAnimation("tutorial03_guide");
                    LssProc.SetGameObjectActive(theStage.WorkTutorialGuide, true);
                    LssProc.SetAnimeSafety(theStage.WorkTutorialGuide, anim);
                    theStage.WorkTutorialGuide.PlayCount = 0;
                    theStage.WorkTutorialGuide.Play();
                    this.state = LocalState.WaitForInput;
                }
                break;
            case LocalState.WaitForInput:
                // Any first-down input releases the pause, clears guard input and the SA lock,
                // then drives the character's UI input and forces a just guard.
                if (InputExt.InputAnyFirstDown())
                {
                    this.theStage.SetGuardInput(false);
                    this.theStage.SetLockSA(false);
                    this.theStage.ReleasePausing();


                    this.theStage.MainChara.UISetInputFrame();
                    this.theStage.MainChara.UISetPushing(true, true);
                    this.theStage.MainChara.UIFeedbackUIFocus(0);
                    this.theStage.MainChara.ForceSetJustGuard();

                    LssProc.SetGameObjectActive(theStage.WorkTutorialGuide, false);
                    this.theStage.UnregisterActionInFrame(this);
                    this.state = LocalState.None;
                }
                break;
        }
    }

	private enum LocalState
	{
		None,
		LockAll,
		WaitForTarget,
		WaitForInput,
	}

}
public class EventSkitPlayer : EventObject
{
	private LocalState state;
	public SkitPlayer Player;
	public EventSkitPlayer()
	{
		this.state = LocalState.Wait;
	}
    public override void OnFrame()
    {
        base.OnFrame();
        switch (this.state)
        {
            case LocalState.Wait:

                // After IsPlaying, removes tutorial objects, stops all sprites, enters the event
                // state, starts the skit cine-in and a half-black fade.
                if (!this.theStage.IsPlaying()) break;

                this.theStage.RemoveTutorialObjects();

                this.theStage.SetAllSpritesToStop(true);
                this.theStage.SetStatePlayingEvent();

                this.theStage.LocalSkitPlayer.CineIn();
                this.theStage.Fader.PushPlayHalfBlack(-200);


                this.state = LocalState.Playing;
                break;
            case LocalState.Playing:
                // Unregisters one frame after the skit starts.
                this.theStage.UnregisterActionInFrame(this);
                break;
        }
    }

	private enum LocalState
	{
		None,
		Wait,
		Playing,

	}
}

public class ExclusiveWaitProcess : EventObject
{
	public int WaitFrames;
	public override void OnFrame()
	{
		base.OnFrame();

		// Once WaitFrames reaches 0, ExitExlusiveLock is called on every later frame. With
		// WaitFrames 2, the first two frames decrement and the third calls it.
		if (WaitFrames == 0)
		{
            this.theStage.ExitExlusiveLock();
		}
		else
		{
			WaitFrames--;
		}
	}
}

public class ImageWindow : EventObject
{
	public FloorWaves.WaveEventEntry me;
	private LocalState state;

	private int stopId;
	public ImageWindow()
	{
		this.state = LocalState.Init;
	}
	public override void OnFrame()
	{
		switch (state)
		{
			case LocalState.Init:
				if (!theStage.IsPlaying()) break;
				// The lock id is kept so the window's completion callback releases exactly this
				// lock before unregistering.
				this.stopId = this.theStage.endStopFlags.SetLock();
				this.theStage.PlayWindow04(me.ExtParam3,()=>{
					state = LocalState.None;
					this.theStage.endStopFlags.ReleaseLock(stopId);
					theStage.UnregisterActionInFrame(this);
				});
				// State moves to None immediately so PlayWindow04 is called once, even though
				// unregistering waits for the callback.
				state = LocalState.None;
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

	}
}
