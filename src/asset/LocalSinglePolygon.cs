/*
 * Keeps a four-vertex quad mesh on the object's MeshFilter, sized by PolygonWidth and
 * PolygonHeight, and maps a rectangle of the first textured material onto it through MeshManager.
 * When UseRatioValues is true, the Ratio fractions crop both the quad and the texture rectangle.
 * OnAwake fills the vertex and UV templates and builds a mesh only if the filter has none. OnReset
 * rebuilds the templates, fetches the renderer and filter, and restores the full crop. OnDraw
 * resizes or creates the mesh, sets UVs from the texture's size and assigns the mesh back, and
 * derived classes extend it.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer)), ExecuteInEditMode]
public class LocalSinglePolygon : LocalMono
{
    /// <summary>
    /// Quad size in the same units as transform.position; GlobalVerticalRect centres it on that
    /// position.
    /// </summary>
    [SerializeField]
    public int      PolygonWidth    = 256;
    public int      PolygonHeight   = 256;

    /// <summary>
    /// Rectangle of the texture to show, in the same units as the texture's width and height, since
    /// OnDraw passes it to MeshManager.SetUV together with TEX.width and TEX.height.
    /// </summary>
    public int      TextureLeft     = 0;
    public int      TextureTop      = 0;
    public int      TextureWidth    = 256;
    public int      TextureHeight   = 256;

    public bool     FlipV           = false;
    public bool     FlipH           = false;

    public MeshRenderer ThisRenderer    = null;
    public MeshFilter   ThisFilter      = null;

    public bool     UseRatioValues  = false;

    public MeshManager.RatioAlignmentH RatioAlignH = MeshManager.RatioAlignmentH.Center;
    public MeshManager.RatioAlignmentV RatioAlignV = MeshManager.RatioAlignmentV.Middle;
    /// <summary>
    /// Fractions of the full quad and texture rectangle, read only when UseRatioValues is true;
    /// Left and Right crop horizontally, Top and Bottom vertically, so RatioRight - RatioLeft is
    /// the share of the width that is kept.
    /// </summary>
    public float    RatioLeft       = 0.0f;
    public float    RatioRight      = 1.0f;
    public float    RatioTop        = 0.0f;
    public float    RatioBottom     = 1.0f;

    /// <summary>
    /// Four-entry vertex and UV templates handed to MeshManager on every draw; OnAwake creates them
    /// only if they are missing, and OnReset always rebuilds them.
    /// </summary>
    protected Vector3[]          forMesh            = null;
    protected Vector2[]          forUV              = null;

    /// <summary>
    /// Axis-aligned rectangle centred on transform.position using the full PolygonWidth and
    /// PolygonHeight, ignoring the Ratio crop, rotation and scale. Example: position (100, 50) with
    /// 256 x 256 gives min (-28, -78) and max (228, 178).
    /// </summary>
    public Rect GlobalVerticalRect
    {
        get
        {
            Vector3 pos = transform.position;

            float h = PolygonHeight / 2.0f;
            float w = PolygonWidth / 2.0f;

            return Rect.MinMaxRect(pos.x - w, pos.y -h, pos.x + w, pos.y + h);
        }
    }

    /// <summary>
    /// With ratios on, the size is scaled by the kept share: RatioLeft 0.25 and RatioRight 0.75
    /// give 256 * 0.5 = 128.
    /// </summary>
    private float RatioPolygonWidth
    {
        get
        {
            if (false == UseRatioValues)
            {
                return PolygonWidth;
            }
            return PolygonWidth * (RatioRight - RatioLeft);
        }
    }

    private float RatioPolygonHeight
    {
        get
        {
            if (false == UseRatioValues)
            {
                return PolygonHeight;
            }
            return PolygonHeight * (RatioBottom - RatioTop);
        }
    }

    /// <summary>
    /// Cropped texture rectangle: the origin moves by the ratio share of the size, and the result
    /// is truncated to int. Example: TextureLeft 0, TextureWidth 256, RatioLeft 0.25, RatioRight
    /// 0.75 give left 64 and width 128; a width of 255 with the same ratios gives 127.
    /// </summary>
    public int RatioTextureLeft
    {
        get
        {
            if (false == UseRatioValues)
            {
                return TextureLeft;
            }
            return (int)(TextureLeft + TextureWidth * RatioLeft);
        }
    }

    public int RatioTextureTop
    {
        get
        {
            if (false == UseRatioValues)
            {
                return TextureTop;
            }
            return (int)(TextureTop + TextureHeight * RatioTop);
        }
    }

    public int RatioTextureWidth
    {
        get
        {
            if (false == UseRatioValues)
            {
                return TextureWidth;
            }
            return (int)(TextureWidth * (RatioRight - RatioLeft));
        }
    }

    public int RatioTextureHeight
    {
        get
        {
            if (false == UseRatioValues)
            {
                return TextureHeight;
            }
            return (int)(TextureHeight * (RatioBottom - RatioTop));
        }
    }

    /// <summary>
    /// Replaces every material slot on ThisRenderer with mat alone; a null mat or unset renderer
    /// leaves the renderer unchanged.
    /// </summary>
    public void SetSingleMaterial(Material mat)
    {
        if (null == mat)
        {
            return;
        }

        MeshRenderer ren = ThisRenderer;
        if (null == ren)
        {
            return;
        }

        ren.materials = new Material[] { mat };
    }

    /// <summary>
    /// Puts t on the renderer's material and makes that material the only slot; a null texture or
    /// renderer is a no-op. UVs were computed from the previous texture's size, so they follow a
    /// new size only after OnDraw runs again.
    /// </summary>
    public void SetTexture(Texture t)
    {
        if (null == t)
        {
            return;
        }

        MeshRenderer ren = ThisRenderer;
        if (null == ren)
        {
            return;
        }

        Material mat = ren.material;
        mat.mainTexture = t;
        ren.materials = new Material[] { mat };
    }

    /// <summary>
    /// Existing templates are kept, not overwritten. ThisFilter must already be assigned, because
    /// its sharedMesh is read without a null check.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        if (null == forMesh)
        {
            forMesh = new Vector3[]
            {
                MeshManager.MeshPoint01,        MeshManager.MeshPoint02,        MeshManager.MeshPoint03,        MeshManager.MeshPoint04
            };
        }

        if (null == forUV)
        {
            forUV = new Vector2[]
            {
                MeshManager.UVPoint01,         MeshManager.UVPoint02,         MeshManager.UVPoint03,         MeshManager.UVPoint04
            };
        }

        MeshFilter m_fil = ThisFilter;
        if (null == m_fil.sharedMesh)
        {
            m_fil.mesh = MeshManager.CreateUnitMesh(forMesh);
            OnDraw();
        }
    }

    /// <summary>
    /// Restores templates, component links and the crop to defaults: full 0..1 ratios with centre
    /// and middle alignment. Size, texture rectangle, flips and UseRatioValues keep their current
    /// values.
    /// </summary>
    protected override void OnReset()
    {
        base.OnReset();

        forMesh = new Vector3[]
            {
                MeshManager.MeshPoint01,        MeshManager.MeshPoint02,        MeshManager.MeshPoint03,        MeshManager.MeshPoint04
            };

        forUV = new Vector2[]
            {
                MeshManager.UVPoint01,         MeshManager.UVPoint02,         MeshManager.UVPoint03,         MeshManager.UVPoint04
            };

        ThisRenderer    = GetComponent<MeshRenderer>();
        ThisFilter      = GetComponent<MeshFilter>();

        RatioTop    = 0.0f;
        RatioLeft   = 0.0f;
        RatioRight  = 1.0f;
        RatioBottom = 1.0f;

        RatioAlignH = MeshManager.RatioAlignmentH.Center;
        RatioAlignV = MeshManager.RatioAlignmentV.Middle;
    }

    /// <summary>
    /// Geometry comes first, then UVs. An existing mesh is resized in place and its bounds are
    /// recalculated; otherwise a new mesh is built with the current size and crop.
    /// </summary>
    protected override void OnDraw()
    {
        base.OnDraw();

        MeshFilter m_fil = ThisFilter;
        if (null == m_fil)
        {
            return;
        }

        Mesh        m_m = m_fil.mesh;
        if (null == m_m)
        {
            if (true == UseRatioValues)
            {
                m_m = MeshManager.CreateUnitMesh(forMesh, PolygonWidth, PolygonHeight, RatioLeft, RatioRight, RatioTop, RatioBottom, RatioAlignH, RatioAlignV);
            }
            else
            {
                m_m = MeshManager.CreateUnitMesh(forMesh, PolygonWidth, PolygonHeight);
            }
        }
        else
        {
            if (true == UseRatioValues)
            {
                MeshManager.SetScaledUnitMesh(m_m, forMesh, PolygonWidth, PolygonHeight, RatioLeft, RatioRight, RatioTop, RatioBottom, RatioAlignH, RatioAlignV);
            }
            else
            {
                MeshManager.SetScaledUnitMesh(m_m, forMesh, PolygonWidth, PolygonHeight);
            }
            m_m.RecalculateBounds();
        }

        MeshRenderer m_ren = ThisRenderer;
        if (null != m_ren)
        {
            // UVs come from the first material that has a main texture; later materials are
            // ignored, and if none has one, the UVs stay as they were.
            Material[] arrMAT = m_ren.sharedMaterials;
            foreach (Material MAT in arrMAT)
            {
                if (null == MAT)
                {
                    continue;
                }

                Texture TEX = MAT.mainTexture;
                if (null == TEX)
                {
                    continue;
                }

                int image_width = TEX.width;
                int image_height = TEX.height;

                MeshManager.SetUV(m_m, forUV, image_width, image_height, RatioTextureLeft, RatioTextureTop, RatioTextureWidth, RatioTextureHeight, FlipH, FlipV);
                break;
            }
        }

        // Assigning the mesh back stores it in the filter when a new mesh had to be created.
        m_fil.mesh = m_m;
    }
}
