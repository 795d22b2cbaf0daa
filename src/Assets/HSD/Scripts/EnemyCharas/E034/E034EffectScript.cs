/*
 * Effect for E034, behaving exactly like E031EffectScript with MainSprite.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E034EffectScript : E031EffectScript
{
}
