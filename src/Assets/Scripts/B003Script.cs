/*
 * Enemy that repeatedly fires an ice bullet at the main character. StandingFrame is a per-frame
 * state machine. It wakes when the character is within 500 units and the enemy is on screen, then
 * plays Action1Animation once. At frame 30 it spawns the effect 152 units up, and at frame 70 it
 * releases that effect. It then fires a bullet, returns to the stand animation, and waits a random
 * number of frames. After the wait it loops while on screen, or falls back to Standing otherwise.
 * The prefab ids are static, so every instance shares them.
 */
using UnityEngine;

public class B003Script : EnemyScript, SubDEGObjectOwner
{
  public SsAnimation Action1Animation;
  public SsAnimation Action2Animation;
  public SsAnimation Action3Animation;
  public GameObject BulletPrefab;
  public GameObject EffectPrefab;

  enum B003State { None, Standing, FirstWaiting, StartMakingIce, MakingIce, WaitingPlayMagic, PlayMagic, Waiting };

  /// <summary>
  /// The order matters: OnRegisterPrefabs reads ids[0] as the bullet and ids[1] as the effect.
  /// </summary>
  public GameObject[] GetSubObjects()
  {
    return new[] { BulletPrefab, EffectPrefab };
  }
  static int bulletId, effectId;


  public void OnRegisterPrefabs(int[] ids)
  {
    bulletId = ids[0];
    effectId = ids[1];
  }
  readonly Vector3 offsetForEffect = new Vector3(0, 152, 0);

  B003Script.B003State eState;
  int counter;

  B003EffectScript ef;

  protected override void OnStart()
  {
    base.OnStart();
    eState = B003State.Standing;
    ef = null;
  }
  protected override void StandingFrame()
  {
    float dist = GetDistanceToChar();
    switch (eState)
    {
      case B003State.Standing:
        if (dist < 500 && IsInScreen())
        {
          eState = B003State.FirstWaiting;
        }
        break;

      case B003State.FirstWaiting:
        //二回目以降の生成までのウェイトタイマーはこっち
        counter++;counter = 0;
        // Goes straight to making ice when on screen; otherwise it returns to Standing to check
        // the distance again.
        if (IsInScreen())
        {
          counter = 0;
          eState = B003State.StartMakingIce;

        }
        else
        {
          eState = B003State.Standing;

        }
        break;
      case B003State.StartMakingIce:
        LssProc.ReleaseOnfinished(ThisSprite);
        LssProc.SetAnimeSafety(ThisSprite, Action1Animation);
        // The action plays once, and the next two states poll AnimFrame to time the effect at
        // frame 30 and the shot at frame 70.
        ThisSprite.PlayCount = 1;
        ThisSprite.AnimFrame = 0;
        ThisSprite.Play();
        eState = B003State.MakingIce;
        break;
      case B003State.MakingIce:
        if (ThisSprite.AnimFrame >= 30)
        {
          Debug.Log(ThisSprite.Animation.name);
          eState = B003State.WaitingPlayMagic;
          // The callback stores the effect in the effect field, which setEffectActive and SetPause
          // use; ef keeps the returned reference for OnRelease.
          ef = CreateEffect<B003EffectScript>(effectId, offsetForEffect, (es) =>
          {
            effect =es;
            es.MainSprite.gameObject.SetActive(true);
            es.MainSprite.AnimFrame = 0;
            es.MainSprite.PlayCount = 1;
            es.MainSprite.AnimationFinished = (ss) =>
            {
            };
            es.MainSprite.Play();
          });
        }
        break;
      case B003State.WaitingPlayMagic:
        if (ThisSprite.AnimFrame >= 70)
        {
          Debug.Log(ThisSprite.Animation.name);
          setEffectActive(false);
          counter = 0;
          eState = B003State.PlayMagic;
        }
        break;
      case B003State.PlayMagic:
        // While the enemy is not live, it stays in PlayMagic without firing.
        if (IsLive)
        {
          CreateBullet<B003BulletScript>(bulletId, (bs) =>
          {

          });
          setEffectActive(false);
          LssProc.ReleaseOnfinished(ThisSprite);
          LssProc.SetAnimeSafety(ThisSprite, StandAnimation);
          ThisSprite.PlayCount = 0;
          ThisSprite.AnimFrame = 0;
          ThisSprite.Play();
          counter = 0;
          eState = B003State.Waiting;
          // The float Range covers 0 to 1, so wait is 0 to 60 frames; for example, 0.5 gives 30.
          wait = (int)(Random.Range(0, 1f) * 60);
        }
        break;
      case B003State.Waiting:
        counter++;
        // With a wait of 0, the first Waiting frame already moves on.
        if (counter >= wait)
        {
          counter = 0;
          if (IsInScreen())
          {
            eState = B003State.StartMakingIce;
          }
          else
            eState = B003State.Standing;

        }
        break;

    }
  }
  int wait;
  public override void OnRelease()
  {
    base.OnRelease();
    if (ef == null) return;
    ef.ReleaseOnLastUpdate();
  }
  void setEffectActive(bool b)
  {
    if (effect == null)
      return;
    // The effect is taken off the stage's per-frame list before it is released.
    theStage.UnregisterActionInFrame(effect);
    effect.ReleaseOnLastUpdate();
  }
  public override void SetPause(bool b)
  {
    base.SetPause(b);
    if (effect == null) return;
    // Pausing the enemy also pauses the effect sprite while one exists.
    effect.MainSprite.SetPause(b);

  }
  B003EffectScript effect;


}
