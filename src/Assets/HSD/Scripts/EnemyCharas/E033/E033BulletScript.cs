/*
 * Bullet for E033, behaving exactly like the inherited E030BulletScript.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E033BulletScript : E030BulletScript
{
}
