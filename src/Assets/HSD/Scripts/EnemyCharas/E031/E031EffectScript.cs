using UnityEngine;
using UnityEngine.Profiling;

using Random = UnityEngine.Random;

public class E031EffectScript : E030EffectScript
{
}
