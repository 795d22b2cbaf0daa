/*
 * Enemy whose standing frame does nothing.
 */
using UnityEngine;

public class B002Script : EnemyScript
{
  protected override void StandingFrame()
  {
  }


}
