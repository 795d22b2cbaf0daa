using UnityEngine;
using UnityEngine.Profiling;

using Random = UnityEngine.Random;

public class E035BulletScript : E032BulletScript
{
}
