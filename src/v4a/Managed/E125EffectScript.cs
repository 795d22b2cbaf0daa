using UnityEngine;

/// <summary>
/// MainSprite plays once. When it finishes, E125Script releases the effect and fires the bullet.
/// </summary>
public class E125EffectScript : EffectBaseScript
{
	public SsSprite MainSprite;
}
