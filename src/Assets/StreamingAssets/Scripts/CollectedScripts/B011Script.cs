/*
 * Enemy identical to B005Script; it adds or overrides nothing.
 */
using UnityEngine;

public class B011Script : B005Script {
}
