using UnityEngine;
using UnityEngine.Profiling;

using Random = UnityEngine.Random;

public class E033EffectScript : E030EffectScript
{
}
