using UnityEngine;

public class E140Script : EnemyScript
{
	public SsAnimation Action1Animation;
	
	enum E140State {
		None,
		Waiting,
		StartAttack,
		WaitingForNextFire
	}

	int waitFrame;
	E140State eState;
	int wait;

	protected override void OnStart ()
	{
		base.OnStart ();

		eState = E140State.Waiting;
	}

	protected override void StandingFrame ()
	{
		float dis = GetDistanceToChar ();

		switch(eState) {
		case E140State.Waiting:
			if(dis < 280) {
				eState = E140State.StartAttack;
			}
			break;

		case E140State.StartAttack:
			// Switching to None first means the animation setup runs only once per attack. The
			// finish callback then sets WaitingForNextFire and picks the next wait.
			eState = E140State.None;

			LssProc.SetAnimeSafety(ThisSprite, Action1Animation);
			ThisSprite.AnimFrame = 0;
			ThisSprite.PlayCount = 1;
			ThisSprite.AnimationFinished = (SsSprite s) => 
			{
				waitFrame = 0;
				eState = E140State.WaitingForNextFire;
				wait = (int)(Random.Range(0f, 1f) * 60);

				LssProc.ReleaseOnfinished(ThisSprite);
				LssProc.SetAnimeSafety(ThisSprite, StandAnimation);
				ThisSprite.PlayCount = 0;
				ThisSprite.AnimFrame = 0;
				ThisSprite.Play();
			};
			ThisSprite.Play();
			break;

		case E140State.WaitingForNextFire:
			if(waitFrame > wait) {
				eState = E140State.StartAttack;
			}
			else {
				++waitFrame;
			}

			break;
		}
	}
}
