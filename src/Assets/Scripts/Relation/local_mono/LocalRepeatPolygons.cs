/*
 * Component that fills its MeshFilter's mesh with a WideSprites by HighSprites grid of units of
 * size UnitSize, tinted with BaseColor and, when TextureMaterial is set, UV-mapped to a pixel
 * rectangle of that material's main texture. OnReset picks up the components, sets defaults and
 * builds once. OnDraw rebuilds from the current fields, and OnDestroyChain destroys the last mesh.
 */
using UnityEngine;

/// <summary>
/// 横,縦に複製インスタンス
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class LocalRepeatPolygons : LocalMono {
    public Mesh mesh;
    public MeshFilter mf;
    public MeshRenderer mr;
	public int WideSprites;
	public int HighSprites;
	public Material TextureMaterial;
    public int TextureLeft;
    public int TextureTop;
    public int TextureWidth;
    public int TextureHeight;
    public Color BaseColor;
    public int UnitSize;
    const string meshName = "LocalRepeatPolygons";

    int spriteCounts {
        get {
            // Unit count shared by the color, UV and triangle setters: 3 wide by 2 high gives 6.
            return WideSprites * HighSprites;
        }
    }

    private void createMesh() {
        // Reusing the filter's mesh keeps one Mesh object across rebuilds; a new one is made only
        // when the filter is empty.
        if (mf.sharedMesh != null) {
            mesh = mf.sharedMesh;
        } else {
            //新しくつくるとき
            mesh = new Mesh();
            mesh.name = meshName;
            mf.sharedMesh = mesh;
        }
        // メッシュ作る
        MeshManager.SetRepeatedUnitMesh(mesh, WideSprites, HighSprites, UnitSize);
        MeshManager.SetMeshColor(mesh, BaseColor, spriteCounts);

        if (TextureMaterial != null) {
            this.GetComponent<Renderer>().material = TextureMaterial;//マテリアルを登録
            Texture t = TextureMaterial.mainTexture;
            if (t != null) {
                MeshManager.SetUV(mesh, t.width, t.height, TextureLeft, TextureTop, TextureWidth, TextureHeight, spriteCounts);
            } else {
                // Without a main texture, a 1 by 1 size and the rectangle 0,0,1,1 are passed, so
                // the four Texture pixel fields have no effect.
                MeshManager.SetUV(mesh, 1, 1, 0, 0, 1, 1, spriteCounts);
            }
        }
        MeshManager.SetUnitTriangles(mesh, spriteCounts);//ついでに三角を作る
        mesh.RecalculateNormals();//ライティングに必要
        mesh.RecalculateBounds();
    }

    protected override void OnDestroyChain() {
        base.OnDestroyChain();
        DestroySafety(mesh);
    }

    protected override void OnDraw() {
        base.OnDraw();
        createMesh();
    }

    protected override void OnReset() {
        base.OnReset();

        mf = GetComponent<MeshFilter>();
        mr = GetComponent<MeshRenderer>();
        mr.castShadows = false;
        mr.receiveShadows = false;

        BaseColor = new Color(1, 1, 1, 1);
        WideSprites = 1;
        HighSprites = 1;
        TextureMaterial = null;
        UnitSize = 1;
        createMesh();
    }
}
