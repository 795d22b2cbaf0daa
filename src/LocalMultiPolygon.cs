/*
 * Renders PolygonsCount rectangles as one mesh. Awake creates a mesh sized by PolygonsCount only
 * when the filter has no shared mesh, and then draws it. OnDraw writes Polygons, TextureUVs and
 * BaseColors into the mesh through MeshManager. Subclasses fill those arrays before they call base
 * Awake, so that the first draw uses them.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class LocalMultiPolygon : LocalMono {

	public static Rect unitRect = new Rect(-0.5f, -0.5f, 1.0f, 1.0f);
	public static Rect unitTexture = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	public static Color unitColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
	
	public int PolygonsCount;
	public Rect[] Polygons;
	public Rect[] TextureUVs;
	public Color[] BaseColors;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		MeshFilter mf = GetComponent<MeshFilter>();
		// An existing shared mesh is kept, and in that case no initial draw runs here.
		if (mf.sharedMesh == null) {
			mf.mesh = MeshManager.CreateUnitMeshes(PolygonsCount);
			OnDraw();
		}
	}

	protected override void OnDestroyChain ()
	{
		base.OnDestroyChain ();
		MeshFilter mf = GetComponent<MeshFilter>();
		Mesh mesh = mf.sharedMesh;
		// The filter is cleared before the mesh is destroyed, so it never keeps a reference to the
		// destroyed mesh.
		mf.sharedMesh = null;
		LocalMono.DestroySafety(mesh);
	}

	protected override void OnDraw ()
	{
		base.OnDraw ();
		MeshFilter mf = GetComponent<MeshFilter>();
		Mesh mesh = mf.mesh;
		mesh = MeshManager.ModifyMeshes(mesh, PolygonsCount, Polygons, TextureUVs, BaseColors);
		mf.mesh = mesh;
	}
}
