/*
 * Effect that carries an assigned MainSprite, which the casting enemies play and watch.
 */
using UnityEngine;

using Random = UnityEngine.Random;

using S = LssProc;

public class E030EffectScript : EffectBaseScript
{
	[Header("外付け")]
	#region public member variables

    public SsSprite MainSprite;

	#endregion public member variables

	#region member variables

	#endregion member variables
}
