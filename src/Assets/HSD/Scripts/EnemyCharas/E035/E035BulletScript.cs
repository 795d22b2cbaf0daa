/*
 * Web trap bullet for E035, inheriting all behaviour from E032BulletScript.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E035BulletScript : E032BulletScript
{
}
