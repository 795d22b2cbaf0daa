using UnityEngine;

/// <summary>
/// Holds only the sprite reference. Frame handling comes from EffectBaseScript.
/// </summary>
public class B004EffectScript : EffectBaseScript
{
  public SsSprite MainSprite;

}
