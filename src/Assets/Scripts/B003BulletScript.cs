/*
 * Ice bullet fired by a B003Script. SetStatus aims it once at a target, and each main-process step
 * then moves it in a straight line. When it hits the main character or drops below the stage's sea
 * level, it hides its sprite, stops the tail particle and plays the explosion particle. OnFrame
 * waits for that particle to stop before unregistering from the stage and releasing. expFlag makes
 * the hit path run at most once per start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class B003BulletScript : BulletBaseScript
{
  enum B003BulletState { None, ReadyToRemove };
  enum LocalState { None, Shooting, Staying, Ground, ReadyToRemove };
  Vector2 Vel;
  B003BulletState bState;
  bool isExpPlaying, isTailPlaying;

  public SsSprite ExpSprite;
  bool expFlag = false;
  public ParticleControllerBase exp;
  ParticleControllerBase tail;

  /// <summary>
  /// Yields nothing once the bullet has hit, so a bullet still waiting for its explosion to finish
  /// cannot hit again.
  /// </summary>
  public override IEnumerable<AttackingParts> GetAttackHitTests()
  {
    if (bState == B003BulletState.ReadyToRemove)
      yield break;
    foreach (var e in base.GetAttackHitTests())
      yield return e;
  }
  protected override void OnStart()
  {
    expFlag = false;
    bState = B003BulletState.None;
    // Only a bullet whose parent is a B003Script is set up; otherwise OnStart returns before the
    // base start and particle setup.
    var p = Parent as B003Script;
    if (p == null)
      return;
    base.OnStart();
    // Particles are fetched only when still null, so a reused object keeps the ones it already
    // has.
    if (tail == null)
      tail = theStage.ParticleSources.ProvideIceTailParticle(transform);
    if (exp == null)
      exp = theStage.ParticleSources.ProvideIceExpParticle(transform);


    // Playing from EndFrame and pausing at once leaves the sprite still on its last frame.
    ThisSprite.AnimFrame = ThisSprite.EndFrame;
    ThisSprite.Play();
    ThisSprite.Pause();

    ExpSprite.gameObject.SetActive(false);

    LssProc.SetMeAndRendererEnable(ThisSprite, true);
  }

  public override void OnFrame()
  {
    base.OnFrame();
    switch (bState)
    {
      case B003BulletState.ReadyToRemove:
        // Removal waits until the explosion particle stops; resetting to None keeps this branch
        // from running again.
        if (exp.IsPlaying) break;
        theStage.UnregisterBullet(this);
        ReleaseOnLastUpdate();
        bState=B003BulletState.None;
        break;
    }
  }


  public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
  {
    if (expFlag)
      return;
    expFlag = true;
    base.CollidedWithMainChar(targetChar, state);
    hitted();
    if (!targetChar.GetIsGuarding())
      HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE17);

  }
  protected override void OnMainProcess()
  {
    base.OnMainProcess();
    Vector3 groundPos = Parent.theStage.SeaLevel.transform.position;
    if (groundPos.y > transform.position.y)
    {
      onGrounded();
      return;
    }
    transform.Translate(Vel);
  }
  /// <summary>
  /// キャラとの衝突用
  /// </summary>
  /// <param name="dst"></param>
  public override void SetStatus(GameObject dst)
  {
    base.SetStatus(dst);
    Vector3 vec = dst.transform.position - transform.position;
    vec.Normalize();
    // Atan2 gives the heading in radians and a quarter turn is added. For a target straight below,
    // vec=(0,-1) gives -π/2+π/2=0, so no rotation; the value is then converted to degrees.
    float yrot = Mathf.Atan2(vec.y, vec.x) + Mathf.PI / 2;
    ThisSprite.transform.localRotation = Quaternion.identity;
    ThisSprite.Rotate2D(yrot * 180 / Mathf.PI);

    // The direction is fixed at aim time, with 50 units per main-process step.
    Vel = vec * 50;
  }

  void onGrounded()
  {
    if (expFlag)
      return;
    expFlag = true;
    hitted();
  }

  void hitted()
  {
    LssProc.SetMeAndRendererEnable(ThisSprite, false);
    tail.StopParticle();
    exp.PlayMainParticle();
    bState = B003BulletState.ReadyToRemove;
  }

  public override void OnRelease()
  {
    base.OnRelease();
  }
  /// <summary>
  /// Remembers which particles were playing when pausing, so unpausing resumes only those.
  /// </summary>
  public override void SetParticlePause(bool b)
  {
    base.SetParticlePause(b);
    if (b)
    {
      isExpPlaying = exp.IsPlaying;
      isTailPlaying = tail.IsPlaying;
      if (exp.IsPlaying)
        exp.MainParticle.Pause();
      if (tail.IsPlaying)
        tail.MainParticle.Pause();
    }
    else
    {
      if (isExpPlaying)
        exp.MainParticle.Play();
      if (isTailPlaying)
        tail.MainParticle.Play();
    }
  }
}
