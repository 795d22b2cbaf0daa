/*
 * Component that builds its grid mesh through the MeshManager For5 setters. OnDraw either rebuilds
 * the mesh from the fields or, in recreate mode, hands the existing mesh to OnMeshModify for
 * in-place edits. It keeps a counter f, which a full build sets to 0 and each recreate pass raises
 * by one before the callback runs. OnStart builds a mesh only when the filter has none, OnReset
 * restores defaults and builds once, and OnDestroyChain destroys the last mesh.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class LocalResolvedPolygons5 : LocalMono {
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
    /// <summary>
    /// Runs in recreate mode with the mesh and this component; a true result triggers normal and
    /// bounds recalculation.
    /// </summary>
    public Func<Mesh, LocalResolvedPolygons5, bool> OnMeshModify;
    const string meshName = "LocalResolvedPolygons5";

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

    /// <summary>
    /// Count of recreate passes since the last full build: createMesh sets it to 0, and
    /// recreateMesh adds 1 before each callback.
    /// </summary>
    int f = 0;

    float forAngle(int x, int y, int typ) {
        return f;
    }

    Vector3 forOffset(int x, int y, int typ) {

        Vector3 offset = new Vector3(0, 0, 0);

        switch (typ) {
        case 0:
            offset.Set(0.1f, 0, 0);
            break;
        case 1:
            offset.Set(0, 0.1f, 0);
            break;
        case 2:
            offset.Set(-0.1f, 0, 0);
            break;
        case 3:
            offset.Set(0, -0.1f, 0);
            break;
        }

        Vector3 rnd = new Vector3(UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f, 0);

        return new Vector3(x - (float)WideResolution / 2, y / 2f - HighResolution, 0) * f * 0.5f + offset * f + rnd * f * 0.1f;
    }

    private void createMesh() {
        f = 0;
        if (mf.sharedMesh != null) {
            mesh = mf.sharedMesh;
        } else {
            mesh = new Mesh();
            mesh.name = meshName;
            mf.sharedMesh = mesh;
        }
        // Emptying the triangles first keeps old indices from pointing past a smaller vertex array
        // when the For5 setter writes new vertices.
        mesh.triangles = new int[0];
        MeshManager.SetResolvedUnitMeshFor5(mesh, WideResolution, HighResolution, UnitSize);
        MeshManager.SetUnitTrianglesFor5(mesh, spriteCounts);
        MeshManager.SetMeshColorFor5(mesh, BaseColor, spriteCounts);

        if (TextureMaterial != null) {
            this.GetComponent<Renderer>().material = TextureMaterial;//マテリアルを登録
            Texture t = TextureMaterial.mainTexture;
            if (t != null) {
                MeshManager.SetResolvedUVFor5(mesh, t.width, t.height, TextureLeft, TextureTop, TextureWidth, TextureHeight,
                    WideResolution, HighResolution);
            } else {
                MeshManager.SetResolvedUVFor5(mesh, 1, 1, 0, 0, 1, 1, WideResolution, HighResolution);
            }
        }
        mesh.RecalculateNormals();//ライティングに必要
        mesh.RecalculateBounds();
    }

    private void recreateMesh() {
        if (OnMeshModify == null) {
            return;
        }
        if (mf.sharedMesh != null) {
            mesh = mf.sharedMesh;
        } else {
            mesh = new Mesh();
            mesh.name = meshName;
            mf.sharedMesh = mesh;
        }
        // The count rises even when the callback later returns false.
        f++;

        if (OnMeshModify(mesh, this)) {
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
    }

    protected override void OnDestroyChain() {
        base.OnDestroyChain();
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
        // Recreate mode starts off at every Awake, so the first OnDraw does a full build unless
        // the mode is set to true before it.
        IsMeshRecreateMode = false;
    }
    protected override void OnStart() {
        base.OnStart();
        // A mesh already on the filter is left untouched at start; a mesh is built only for an
        // empty filter.
        if (mf.sharedMesh == null) {
            createMesh();
        }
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
        // Defaults give a 1 by 1 grid of unit size 1 in opaque white with no material, built right
        // away.
        createMesh();
    }
}
