/*
 * Enemy identical to B009Script; it adds or overrides nothing.
 */
using UnityEngine;

public class B015Script : B009Script {
}
