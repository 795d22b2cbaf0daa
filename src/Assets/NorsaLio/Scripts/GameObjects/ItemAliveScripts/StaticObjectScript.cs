using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ステージに置かれた壊せるもの (樽、剣、盾: HSDStaticObjectType). StaticObjectManagerのプールから作られ、
/// ステージに登録される. キャラの通常攻撃や特殊攻撃が当たると壊れる.
/// </summary>
public class StaticObjectScript : DEGameObject
{
	public SsSprite ThisSprite;

	/// <summary>壊れるアニメ (無ければすぐ消える)</summary>
	public SsAnimation BreakAnimation;

	bool broken;

	protected override bool startOnRestart
	{
		get { return true; }
	}

	public override int Priority
	{
		get { return 4; }
	}

	protected override void OnStart()
	{
		base.OnStart();
		broken = false;
	}

	public override void SetAllSpritesToPause(bool pause)
	{
		if (ThisSprite != null)
		{
			ThisSprite.SetPause(pause);
		}
	}

	public override IEnumerable<DefencingParts> GetDefenceHitTests()
	{
		if (broken || ThisSprite == null)
		{
			yield break;
		}
		workDParts.Source = ThisSprite;
		yield return workDParts;
	}

	public void OnHitByNormalAttack()
	{
		breakThis();
	}

	public void OnHitBySpecialAttack()
	{
		breakThis();
	}

	void breakThis()
	{
		if (broken)
		{
			return;
		}
		broken = true;

		if (BreakAnimation == null || ThisSprite == null)
		{
			release();
			return;
		}

		LssProc.SetAnimeSafety(ThisSprite, BreakAnimation);
		ThisSprite.PlayCount = 1;
		ThisSprite.AnimationFinished = s =>
		{
			LssProc.ReleaseOnfinished(ThisSprite);
			release();
		};
		ThisSprite.Play();
	}

	void release()
	{
		theStage.UnregisterStaticObject(this);
		ReleaseOnLastUpdate();
	}
}
