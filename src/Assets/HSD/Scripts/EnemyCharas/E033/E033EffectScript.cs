/*
 * Effect for E033, behaving exactly like E030EffectScript with MainSprite.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E033EffectScript : E030EffectScript
{
}
