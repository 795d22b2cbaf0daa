using UnityEngine;
using Util;

public class B002Script : EnemyScript
{
  protected override void StandingFrame()
  {
  }


}
