/*
 * Effect object created by B003Script; it adds one sprite field.
 */
using UnityEngine;

public class B003EffectScript : EffectBaseScript
{
  public SsSprite MainSprite;

  public override void OnFrame()
  {
    base.OnFrame();
  }
}
