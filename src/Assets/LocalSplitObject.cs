/*
 * Keeps two child polygons in step with one set of shared settings. On each draw it copies the
 * material, the polygon size and the texture rectangle into Upper and Downer, calling SetDirtyFlag
 * on each. It then places them at fixed offsets around the field axis point.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LocalSplitObject : LocalMono
{
	public LocalSinglePolygon Upper;
	public LocalSinglePolygon Downer;
	public float FieldAxisX = 0;
	public float FieldAxisY = 0;
	public Material CommonMaterial;
	public int PolygonWidth = 0;
	public int PolygonHeight = 0;
	public int TextureLeft = 0;
	public int TextureTop = 0;
	public int TextureWidth = 0;
	public int TextureHeight = 0;
	public bool HasMeshCollider = false;

	protected override void OnDraw()
	{
		base.OnDraw();
		LocalSinglePolygon[] sps = new LocalSinglePolygon[] { Upper, Downer };
		// A missing child is skipped, so either half can be left unset.
		foreach(var sp in sps)
		{
			if(sp == null)
			{
				continue;
			}
			sp.SetSingleMaterial(CommonMaterial);
			sp.PolygonHeight = PolygonHeight;
			sp.PolygonWidth = PolygonWidth;
			sp.TextureHeight = TextureHeight;
			sp.TextureWidth = TextureWidth;
			sp.TextureLeft = TextureLeft;
			sp.TextureTop = TextureTop;
			sp.SetDirtyFlag();
		}
		SetPosition();
	}
	public void SetPosition()
	{
		if(Upper != null)
		{
			// With FieldAxisX and FieldAxisY at 0, Upper sits at (-480, 120) and Downer at (-160,
			// -120). Both take this object's own local z, not their own.
			Upper.transform.localPosition = new Vector3(FieldAxisX-480f
				, FieldAxisY +120f
				, transform.localPosition.z);
		}
		if(Downer != null)
		{
			Downer.transform.localPosition = new Vector3(FieldAxisX-160f
				, FieldAxisY -120f
				, transform.localPosition.z);
		}
	}
}
