/*
 * Effect type whose only member is the sprite that B021Script sets up and plays once per spell.
 */
using UnityEngine;

public class B021EffectScript : EffectBaseScript
{
	public SsSprite MainSprite;
}
