/*
 * Fire bullet fired by a B004Script. It starts in Waiting and counts frames until WaitFrames is
 * reached. It then moves in a straight line, 35 units per main-process step, toward the target
 * given to SetStatus. Hitting the main character or falling below the sea level hides its sprite,
 * stops the tail and plays a large explosion. OnFrame then unregisters and releases it once the
 * explosion stops.
 */
using UnityEngine;

public class B004BulletScript : BulletBaseScript
{
  public enum B004BulletState { None, Waiting, Shooting, ReadyToRemove };
  Vector2 Vel;
  public B004BulletState bState;
  bool isExpPlaying, isTailPlaying;

  bool expFlag = false;
  public int WaitFrames = 0;
  int shotFrameCount = 0;
  public ParticleControllerBase exp;
  ParticleControllerBase tail;

  protected override void OnStart()
  {
    expFlag = false;
    shotFrameCount = 0;
    // The state is set to Waiting even when the parent is not a B004Script and the rest of setup
    // is skipped.
    bState = B004BulletState.Waiting;
    var p = Parent as B004Script;
    if (p == null)
      return;
    base.OnStart();
    if (tail == null)
      tail = theStage.ParticleSources.ProvideFireTailParticle(transform);
    if (exp == null)
      exp = theStage.ParticleSources.ProvideLargeFireExpParticle(transform);


    LssProc.SetMeAndRendererEnable(ThisSprite, true);
    tail.PlayMainParticle();
    exp.StopParticle();
  }

  public override void OnFrame()
  {
    base.OnFrame();
    switch (bState)
    {
      case B004BulletState.Waiting:
        // The check runs before the increment. With WaitFrames 3 the counts are 0, 1, 2, 3, so
        // Shooting begins on the fourth OnFrame; with 0 it begins on the first.
        if (shotFrameCount >= WaitFrames)
          bState = B004BulletState.Shooting;
        shotFrameCount++;
        break;

      case B004BulletState.Shooting:
        break;

      case B004BulletState.ReadyToRemove:
        if (exp.IsPlaying) break;
        theStage.UnregisterBullet(this);
        ReleaseOnLastUpdate();
        bState = B004BulletState.None;
        break;
    }
  }


  public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
  {
    base.CollidedWithMainChar(targetChar, state);
    LssProc.SetMeAndRendererEnable(ThisSprite, false);
    tail.StopParticle();
    exp.PlayMainParticle();
    if (!targetChar.GetIsGuarding())
      HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE16);
    bState = B004BulletState.ReadyToRemove;
  }
  protected override void OnMainProcess()
  {
    // While Waiting, the bullet neither moves nor runs the base process or the ground check.
    if (bState == B004BulletState.Waiting)
      return;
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
    ThisSprite.transform.localRotation = Quaternion.identity;


    // The direction is fixed at aim time, and the sprite keeps identity rotation.
    Vel = vec * 35;
  }

  void onGrounded()
  {
    // expFlag keeps later steps below sea level from restarting the explosion.
    if (expFlag)
      return;
    expFlag = true;
    LssProc.SetMeAndRendererEnable(ThisSprite, false);
    tail.StopParticle();
    exp.PlayMainParticle();
    bState = B004BulletState.ReadyToRemove;
  }

  public override void SetParticlePause(bool b)
  {
    base.SetParticlePause(b);
    // Remembers which particles were playing so unpausing resumes only those.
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
