/*
 * Enemy that, after 60 standing frames, runs a three-stage attack on Action01 through chained
 * AnimationFinished callbacks. The stages are frames up to 20 once, then 20 to 26 ten times, then
 * 27 to the end once, before returning to StandAnimation with its flags and counter cleared. Past
 * frame 46 it plays a sound, and past frame 50 a particle 34 units down, each once per attack. Its
 * bad status applies only when the last defence hit had id sp_attack01. Its crash vectors have
 * zero velocity and IsMoving false.
 */
using UnityEngine;

public class B001Script : EnemyScript
{

  protected const int WalkTime = 60;

  protected int walkCount = 0;

  public SsAnimation Action01;
  public SsAnimation Action02;
  public SsAnimation Action03;
  bool effectFlag = false, seFlag = false;
  ParticleControllerBase effect;


  bool enableBadStatus = false;

  public override void OnDefenceHit(string id)
  {
    // Each defence hit overwrites the flag, so only the most recent hit's id matters.
    if (id == "sp_attack01")
    {
      enableBadStatus = true;
    }
    else
      enableBadStatus = false;

  }
  public override BadStatusParam GetBadStatusParam()
  {
    return enableBadStatus ? base.GetBadStatusParam() : BadStatusParam.Empty;
  }

  protected override void StandingFrame()
  {
    if (ThisSprite.Animation == Action01 && !effectFlag && ThisSprite.AnimFrame > 50)
    {
      effectFlag = true;
      // The particle is provided once and replayed on later attacks.
      if (effect == null)
        effect = theStage.ParticleSources.ProvideHardAttackParticle(this, new Vector3(0, -34, 0));
      effect.PlayMainParticle();
    }
    if (ThisSprite.Animation == Action01 && !seFlag && ThisSprite.AnimFrame > 46)
    {
      seFlag = true;
      HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE21);
    }
    walkCount++;
    // The attack starts only from StandAnimation, so it cannot restart mid-attack even though
    // walkCount keeps rising; the final callback resets the counter to 0.
    if (walkCount >= WalkTime && ThisSprite.Animation == StandAnimation)
    {
      LssProc.SetAnimeSafety(ThisSprite, Action01);
      ThisSprite.PlayCount = 1;
      ThisSprite.EndFrame = 20;
      // Each callback installs the next one before calling Play, so the stages run in order.
      ThisSprite.AnimationFinished = (s) =>
      {
        ThisSprite.EndFrame = 26;
        ThisSprite.AnimFrame = 20;
        ThisSprite.StartFrame = 20;
        ThisSprite.PlayCount = 10;
        ThisSprite.AnimationFinished = (ss) =>
        {
          ThisSprite.PlayCount = 1;
          ThisSprite.EndFrame = ThisSprite.Animation.EndFrame;
          ThisSprite.StartFrame = 27;
          ThisSprite.AnimFrame = 27;
          ThisSprite.AnimationFinished = (sss) =>
          {
            LssProc.SetAnimeSafety(ThisSprite, StandAnimation);
            effectFlag = false;
            seFlag = false;
            walkCount = 0;
          };
          ThisSprite.Play();
        };
        ThisSprite.Play();
      };
    }
  }
  protected override void CalcBrewVector()
  {
    crashVector.SetParameters(transform.position, Vector3.zero, Vector3.zero);
    crashVector.SetReboundCo(0.4f);
    crashVector.SetReboundHeight(EnemyPosHeight);
    crashVector.IsMoving = false;
  }
  protected override void CalcPushBrewVector()
  {
    crashVector.SetParameters(transform.position, Vector3.zero, Vector3.zero);
    crashVector.SetReboundCo(0.4f);
    crashVector.SetReboundHeight(EnemyPosHeight);
    crashVector.IsMoving = false;
  }
  public override void OnPostPush(MovingChara c)
  {
    c.SetKnockBack();
  }

}
