/*
 * Bullet for E034, behaving exactly like the inherited E031BulletScript.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E034BulletScript : E031BulletScript
{
}
