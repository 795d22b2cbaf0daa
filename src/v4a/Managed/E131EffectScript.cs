using UnityEngine;

/// <summary>
/// Lets E131Script's inherited code create it as an E130EffectScript.
/// </summary>
public class E131EffectScript : E130EffectScript
{
}
