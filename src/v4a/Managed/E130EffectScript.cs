using UnityEngine;

/// <summary>
/// MainSprite is started by E130Script and paused along with it.
/// </summary>
public class E130EffectScript : EffectBaseScript
{
	public SsSprite MainSprite;
}
