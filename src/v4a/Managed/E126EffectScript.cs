using UnityEngine;

/// <summary>
/// Being an E125EffectScript lets the inherited firing code of E126Script use it.
/// </summary>
public class E126EffectScript : E125EffectScript
{
}
