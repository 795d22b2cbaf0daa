/*
 * Effect identical to B003EffectScript; it adds or overrides nothing.
 */
using UnityEngine;

public class B013EffectScript : B003EffectScript {
}
