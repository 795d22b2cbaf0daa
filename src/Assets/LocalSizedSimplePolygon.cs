/*
 * Builds a textured rectangle mesh for this object's MeshFilter. On awake it creates a unit mesh
 * if none exists and draws it at once. On draw with Top cut alignment, it maps UVs to a texture
 * sub-rectangle sized by the ratios, using the first non-null material's main texture. It then
 * scales the mesh to the polygon size times the ratios, offset by half the size trimmed away.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class LocalSizedSimplePolygon : LocalMono
{
	public int PolygonWidth = 0;
	public int PolygonHeight = 0;
	public int TextureLeft = 0;
	public int TextureTop = 0;
	public int TextureWidth = 0;
	public int TextureHeight = 0;
	/// <summary>
	/// WidthRatio and HeightRatio shrink both the texture rectangle and the polygon size, but only
	/// when CutAlignment is Top.
	/// </summary>
	public float WidthRatio = 0;
	public float HeightRatio = 0;
	public CutAlignmentFlag CutAlignment = CutAlignmentFlag.None;
	public enum CutAlignmentFlag
	{
		None = 0,
		Top = 1,
	};

	public void SetSingleMaterial(Material mat)
	{
		if(mat == null)
		{
			return;
		}
		MeshRenderer mr = GetComponent<MeshRenderer>();
		if(mr == null)
		{
			return;
		}
		mr.materials = new Material[]{mat};
	}
	protected override void OnAwake()
	{
		base.OnAwake();
		MeshFilter mf = GetComponent<MeshFilter>();
		// Only an object with no mesh yet gets a fresh unit mesh, so an existing mesh is left in
		// place here.
		if(mf.sharedMesh == null)
		{
			mf.mesh = MeshManager.CreateUnitMesh();
			OnDraw();
		}
	}
	protected override void OnDraw()
	{
		base.OnDraw();
		MeshFilter mf = GetComponent<MeshFilter>();
		Mesh m = mf.mesh;
		if(m == null)
		{
			m = MeshManager.CreateUnitMesh();
		}
		MeshRenderer mr = GetComponent<MeshRenderer>();
		if(mr != null)
		{
			foreach(var mat in mr.sharedMaterials)
			{
				if(mat == null)
				{
					continue;
				}
				Texture tex = mat.mainTexture;
				float limgw = tex.width;
				float limgh = tex.height;
				if(CutAlignment == CutAlignmentFlag.Top)
				{
					MeshManager.SetUV(m, limgw, limgh
						, TextureLeft, TextureTop, TextureWidth * WidthRatio, TextureHeight * HeightRatio);
				}
				// Only the first non-null material drives the UVs; later materials are ignored.
				break;
			}
		}
		if(CutAlignment == CutAlignmentFlag.Top)
		{
			// Example: PolygonWidth 100 with WidthRatio 0.6 gives width 60 and x offset
			// 100*0.4*0.5 = 20, centring the trimmed quad.
			MeshManager.SetScaledUnitMeshWithOffset(m
				, PolygonWidth * WidthRatio, PolygonHeight * HeightRatio
				, PolygonWidth * (1-WidthRatio)*0.5f, PolygonHeight * (1-HeightRatio)*0.5f);
		}
		m.RecalculateBounds();
		mf.mesh = m;
	}
}
