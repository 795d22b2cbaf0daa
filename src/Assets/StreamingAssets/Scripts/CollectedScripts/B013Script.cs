/*
 * Enemy identical to B003Script; it adds or overrides nothing.
 */
using UnityEngine;

public class B013Script : B003Script {
}
