/*
 * Web trap bullet. Its animation has three sections: an appear section, a loop over frames 110 to
 * 160 while it stands, and a final section from frame 161 that plays when it is removed. Touching
 * the main character or taking a special attack sets ReadyToRemove. The next OnFrame jumps to the
 * removal frames and sets isRemoving, and the bullet unregisters and releases itself when that
 * animation ends. It reports one attack hit area and one defence hit area, both taken from its own
 * sprite.
 */
using System.Collections;

using UnityEngine;

using Random = UnityEngine.Random;

public class E032BulletScript : BulletBaseScript
{
    #region defines

    enum E032BulletState
    {
        None = 0,
        Appear,
        Standing,
        ReadyToRemove
    }

    #endregion defines

    #region memver variavles

    /// <summary>
    /// Set once the removal animation starts. Later hits and special attacks then return early
    /// instead of restarting removal.
    /// </summary>
    bool isRemoving;

    E032BulletState bState;

    #endregion memver variavles

    #region override/implement BulletBaseScript

    public override bool IsBreakableBySA()
    {
        return true;
    }

    protected override AttackingParts createDefaultWorkAttackingInstance()
    {
        // Gives this bullet an AttackingPartsField as its attack part.
        return new AttackingPartsField();
    }

    public override System.Collections.Generic.IEnumerable<AttackingParts> GetAttackHitTests()
    {
        // The source is reassigned on each enumeration, then the single shared part is yielded.
        workAParts.Source = ThisSprite;
        yield return workAParts;
    }

    public override System.Collections.Generic.IEnumerable<DefencingParts> GetDefenceHitTests()
    {
        workDParts.Source = ThisSprite;
        yield return workDParts;
    }

    public override void OnHitBySpecialAttack ()
    {
        if (isRemoving)
            return;

        bState = E032BulletState.ReadyToRemove;
    }

    #endregion override BulletBaseScript

    #region MonoBehaviour

    protected override void OnStart ()
    {
        base.OnStart ();

        bState = E032BulletState.Appear;

        ThisSprite.AnimFrame = 0;
        ThisSprite.StartFrame = 0;
        // The sprite plays once, from frame 0 to the animation's last frame.
        ThisSprite.EndFrame = ThisSprite.Animation.EndFrame;
        ThisSprite.PlayCount = 1;
        ThisSprite.Play ();

        isRemoving = false;
    }

    public override void OnFrame ()
    {
        base.OnFrame ();

        var s = bState;
        switch (s)
        {
            case E032BulletState.Appear:
                {
                    // The appear section ends at frame 110.
                    if (ThisSprite.AnimFrame >= 110)
                    {
                        bState = E032BulletState.Standing;
                    }
                }
                break;
            case E032BulletState.Standing:
                // Example: on reaching frame 160 the sprite rewinds to 110, so frames 110 to 160
                // loop while the bullet stands.
                if (ThisSprite.AnimFrame >= 160)
                {
                    ThisSprite.AnimFrame = 110;
                    ThisSprite.Play ();
                }
                break;
            case E032BulletState.ReadyToRemove:
                isRemoving = true;
                // Jumping to frame 161 starts the removal section. Setting the state to None below
                // makes this case run once.
                ThisSprite.AnimFrame = 161;
                ThisSprite.Play ();

                // ここでは判定を消さないので次でAttackPartsがないまま終了となる
                bState = E032BulletState.None;

                ThisSprite.AnimationFinished = (SsSprite ss) =>
                {
                    LssProc.ReleaseOnfinished (ThisSprite);
                    theStage.UnregisterBullet (this);
                    ReleaseOnLastUpdate ();
                };
                break;
        }
    }

    public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
	{
        // 消える最中
        if (isRemoving)
            return;

        // Removal is queued before the base collision handling and the knockback.
        bState = E032BulletState.ReadyToRemove;

		base.CollidedWithMainChar(targetChar, state);

		// Neutral, Defenced and JustDefenced each knock the character back with a pushed force of
		// 3; other states get nothing.
		switch(state)
		{
			case HSDCharaState.Neutral:
			case HSDCharaState.Defenced:
				{
					targetChar.SetKnockBack();
					targetChar.AddPushedForce(3);
				}
				break;
			case HSDCharaState.JustDefenced:
				{
					targetChar.SetKnockBack();
					targetChar.AddPushedForce(3);
				}
				break;
			default:
				{
					// nop
				}
				break;
		}

		// The sound is played only when the character is not guarding.
		if(!targetChar.GetIsGuarding())
		{
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE18);
		}
	}

    #endregion MonoBehaviour
}
