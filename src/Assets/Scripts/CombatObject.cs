/*
 * Base for stage combat objects. In OnAwake it builds its particle set and reusable attacking and
 * defending work parts, whose types come from overridable factories. It also holds a reference to
 * its StageDemoMaster. Hit-test enumerators, the frame hook and the hit callbacks are empty
 * defaults that subclasses override. Helpers move the object along X, optionally adding the main
 * character's Speed, and measure distances to another object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DEGameObject : LocalMonoPooled,WithSsSprites, CombatObject, StageObject, FrameAction 
{
  protected LocalSet<ParticleControllerBase> particles;
  protected AttackingParts workAParts;
  protected DefencingParts workDParts;

  public int RegisterParticle(ParticleControllerBase p)
  {
    return particles.Register(p);
  }
  /// <summary>
  /// Registers p only when id is not yet a key, and writes the new key back into id, so passing the
  /// same field on each call registers once. An id of 0 never matches because LocalSet numbers from
  /// 1.
  /// </summary>
  protected ParticleControllerBase RegisterParticleIfNew(ref int id,ParticleControllerBase p)
  {
    if (particles.ContainsKey(id))
      return p;
    id = particles.Register(p);
    return p;
  }
  public void StopAllParticles()
  {
    foreach (var e in particles)
      e.Value.StopParticle();
  }
  protected virtual AttackingParts createDefaultWorkAttackingInstance()
  {

    return new AttackingPartsField();

  }
  protected virtual DefencingParts createDefaultWorkDefendingInstance()
  {
    return new DefencingParts();
  }


  /// <summary>
  /// Subclasses choose the work part types by overriding the two factories called here.
  /// </summary>
  protected override void OnAwake()
  {
    base.OnAwake();
    workAParts = createDefaultWorkAttackingInstance();
    workDParts = createDefaultWorkDefendingInstance();
    particles = new LocalSet<ParticleControllerBase>();
  }


  public void SetParentStage(StageDemoMaster s)
  {
    theStage = s;
  }

  public StageDemoMaster theStage
  {
    get { return _theStage; }
    set { _theStage = value; }
  }
  protected StageDemoMaster _theStage;

  public virtual void SetAllSpritesToPause(bool pause)
  {
  }
  public virtual void OnFrame() { }
  public virtual int Priority { get { return -1; } }
  public virtual IEnumerable<AttackingParts> GetAttackHitTests() { yield break; }
  public virtual IEnumerable<DefencingParts> GetDefenceHitTests() { yield break; }
  public virtual IEnumerable<DefencingParts> GetGuardHitTests() { yield break; }
  public virtual void OnAttackHit(string id) { }
  public virtual void OnDefenceHit(string id) { }
  public virtual void OnGuardHit(string id) { }


  protected void MoveThis(float x)
  {
    transform.Translate(x, 0, 0);
  }
  /// <summary>
  /// Adds the main character's Speed along X so the object keeps pace with it.
  /// </summary>
  protected void MoveWithChara()
  {
    transform.Translate(theStage.MainChara.Speed, 0, 0);
  }
  protected void MoveWithChara(float x)
  {
    transform.Translate(x + theStage.MainChara.Speed, 0, 0);
  }

  public float GetDistance(DEGameObject dst)
  {
    // Vector2.Distance drops Z, so only X and Y count.
    return Vector2.Distance(transform.position, dst.transform.position);
  }
  //キャラから見たdstの方向
  public float GetDistanceXWithSign(DEGameObject dst)
  {
    // The result is positive when dst lies to the right.
    return dst.transform.position.x - transform.position.x;
  }
}
