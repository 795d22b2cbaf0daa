/*
 * Each player update moves the object to the next point of a Bezier path and resizes the sibling
 * LocalSinglePolygon from a Hermite curve. Both arrays are built once in OnAwake with 30 as the
 * last argument and are read at the same index i, which goes back to 0 when it reaches the Bezier
 * array's length.
 */
using UnityEngine;

public class LocalAnime : LocalMono {

	Vector2[] ani;
	Vector2[] anis;
	int i;
	LocalSinglePolygon lp;
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		var v = new Vector2(0, 0);
		var v2 = new Vector2(0, 100);
		var v3 = new Vector2(100, 0);
		var v4 = new Vector2(100, -100);
	
		var vs = new Vector2(0, 0);
		var vs2 = new Vector2(0, 1);
		var vs3 = new Vector2(1, 0);
		var vs4 = new Vector2(0, -1);

		ani = FloatCache.CreateBezier(v, v2, v3, v4, 30); 
		anis = FloatCache.CreateHermite(vs, vs2, vs3, vs4, 30);
		lp = GetComponent<LocalSinglePolygon>();
	}
	
	protected override void OnPlayerUpdate ()
	{
		base.OnPlayerUpdate ();
		if(i>=ani.Length)
			i=0;
		gameObject.transform.localPosition = new Vector3(ani[i].x, ani[i].y, gameObject.transform.localPosition.z);
		// Curve values are scaled by 64 and truncated by the int cast, so an x of 0.5 gives a
		// width of 32 and 0.99 gives 63.
		lp.PolygonHeight = (int) (64.0f * anis[i].y);
		lp.PolygonWidth = (int) (64.0f * anis[i].x);
		lp.SetDirtyFlag();
		i++;
	}
}
