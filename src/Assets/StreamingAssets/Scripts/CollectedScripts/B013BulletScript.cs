/*
 * Bullet identical to B003BulletScript; it adds or overrides nothing.
 */
using UnityEngine;

public class B013BulletScript : B003BulletScript {
}
