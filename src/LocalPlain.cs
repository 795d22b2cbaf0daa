/*
 * Draws one rectangle of PolygonWidth by PolygonHeight in PlainColor. Awake creates a unit mesh
 * and draws it only when none is shared, and OnDraw recolors and rescales the mesh and then
 * recomputes its bounds.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class LocalPlain : LocalMono {

	public int PolygonWidth;
	public int PolygonHeight;
	public Color PlainColor;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf.sharedMesh == null) {
			mf.mesh = MeshManager.CreateUnitMesh();
			OnDraw();
		}
	}

	protected override void OnDraw ()
	{
		base.OnDraw ();
		MeshFilter mf = GetComponent<MeshFilter>();
		Mesh mesh = mf.mesh;

		if(mesh==null)
		{
			mesh = MeshManager.CreateUnitMesh();
		}
		
		MeshManager.SetMeshColor(mesh, PlainColor);
		MeshManager.SetScaledUnitMesh(mesh, PolygonWidth, PolygonHeight);
		// Bounds are recomputed after the vertices are rescaled, so they match the new size.
		mesh.RecalculateBounds();
		mf.mesh = mesh;
	}
}
