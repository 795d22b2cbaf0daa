using UnityEngine;
using Util;

public class B004EffectScript : EffectBaseScript
{
  public SsSprite MainSprite;

}
