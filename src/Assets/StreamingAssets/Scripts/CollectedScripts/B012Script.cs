/*
 * Enemy identical to B002Script; it adds or overrides nothing.
 */
using UnityEngine;

public class B012Script : B002Script {
}
