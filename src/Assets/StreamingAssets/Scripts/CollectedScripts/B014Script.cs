/*
 * Enemy using only EnemyScript's default behaviour; it overrides nothing.
 */
using UnityEngine;

public class B014Script : EnemyScript {
}
