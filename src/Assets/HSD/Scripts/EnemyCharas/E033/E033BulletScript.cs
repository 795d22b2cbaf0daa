using UnityEngine;
using UnityEngine.Profiling;

using Random = UnityEngine.Random;

public class E033BulletScript : E030BulletScript
{
}
