/*
 * Effect type for E031, behaving exactly like E030EffectScript.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E031EffectScript : E030EffectScript
{
}
