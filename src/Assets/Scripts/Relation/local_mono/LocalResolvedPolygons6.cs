/*
 * Component that builds its grid mesh with the MeshManager For6 setters. A full build clears the
 * triangles, then writes WideResolution by HighResolution cells, triangles and BaseColor, then UVs
 * when TextureMaterial is set. In recreate mode, OnDraw only makes sure the filter holds a mesh
 * and leaves its data unchanged, because there is no modify callback. OnAwake turns recreate mode
 * off, OnReset restores defaults and builds once, and OnDestroyChain destroys the last mesh.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class LocalResolvedPolygons6 : LocalMono {
    public Mesh mesh;
    public MeshFilter mf;
    public MeshRenderer mr;
	/// <summary>
	/// 横解像度（分割する数＝分割不能は無い,最小値は1,0とマイナスは認めない）
	/// </summary>
	public int WideResolution;
	/// <summary>
	/// 縦解像度（分割する数＝最小値は1,0とマイナスは認めない）
	/// </summary>
	public int HighResolution;
	public Material TextureMaterial;
    public int TextureLeft;
    public int TextureTop;
    public int TextureWidth;
    public int TextureHeight;
    public Color BaseColor;
    public int UnitSize;
    const string meshName = "LocalResolvedPolygons6";

    int spriteCounts {
        get {
            return WideResolution * HighResolution;
        }
    }

    /// <summary>
    /// メッシュ再構築モード
    /// メッシュを再構築するだけで、既知のメッシュは新しくつくらない
    /// </summary>
    /// <value><c>true</c> if mesh recreate mode; otherwise, <c>false</c>.</value>
    public bool IsMeshRecreateMode {
        get;
        set;
    }

    private void createMesh() {
        if (mf.sharedMesh != null) {
            mesh = mf.sharedMesh;
        } else {
            mesh = new Mesh();
            mesh.name = meshName;
            mf.sharedMesh = mesh;
        }
        // Cleared before new vertices go in, so no old triangle index can point past a smaller
        // vertex array.
        mesh.triangles = new int[0];
        MeshManager.SetResolvedUnitMeshFor6(mesh, WideResolution, HighResolution, UnitSize);
        MeshManager.SetUnitTrianglesFor6(mesh, spriteCounts);
        MeshManager.SetMeshColorFor6(mesh, BaseColor, spriteCounts);

        if (TextureMaterial != null) {
            this.GetComponent<Renderer>().material = TextureMaterial;//マテリアルを登録
            Texture t = TextureMaterial.mainTexture;
            if (t != null) {
                MeshManager.SetResolvedUVFor6(mesh, t.width, t.height, TextureLeft, TextureTop, TextureWidth, TextureHeight,
                    WideResolution, HighResolution);
            } else {
                // Without a main texture, a 1 by 1 size and the rectangle 0,0,1,1 are passed, so
                // TextureLeft, TextureTop, TextureWidth and TextureHeight have no effect.
                MeshManager.SetResolvedUVFor6(mesh, 1, 1, 0, 0, 1, 1, WideResolution, HighResolution);
            }
        }
        mesh.RecalculateNormals();//ライティングに必要
        mesh.RecalculateBounds();
    }

    private void recreateMesh() {

        // Only fetches or creates the mesh; its vertices, colors and UVs stay as the last full
        // build left them.
        if (mf.sharedMesh != null) {
            mesh = mf.sharedMesh;
        } else {
            mesh = new Mesh();
            mesh.name = meshName;
            mf.sharedMesh = mesh;
        }
    }

    protected override void OnDestroyChain() {
        base.OnDestroyChain();
        // Destroys whichever mesh createMesh or recreateMesh last took from or gave to the filter.
        DestroySafety(mesh);
    }

    protected override void OnDraw() {
        base.OnDraw();
        if (IsMeshRecreateMode) {
            recreateMesh();
        } else {
            createMesh();
        }
    }
    protected override void OnAwake() {
        base.OnAwake();
        IsMeshRecreateMode = false;
    }
    protected override void OnReset() {
        base.OnReset();
        mf = GetComponent<MeshFilter>();
        mr = GetComponent<MeshRenderer>();
        mr.castShadows = false;
        mr.receiveShadows = false;

        BaseColor = new Color(1, 1, 1, 1);
        WideResolution = 1;
        HighResolution = 1;
        TextureMaterial = null;
        UnitSize = 1;
        createMesh();
    }
}
