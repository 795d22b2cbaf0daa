/*
 * Adds a uniform vertex colour to the textured quad. After base.OnDraw, it resizes the mesh and
 * sets UVs again, then passes the four-entry forColors array and the current BaseColor to
 * MeshManager.SetMeshColor. AddAlphaColor and SetAlphaColor change only the BaseColor field,
 * clamping alpha to 0..1, so the mesh is recoloured only on a later OnDraw.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer)), ExecuteInEditMode]
public class LocalSinglePolygonColored : LocalSinglePolygon
{
    /// <summary>
    /// Colour used to fill all four entries of forColors, and passed again on every draw; the alpha
    /// helpers change only its alpha.
    /// </summary>
    public Color    BaseColor   = Color.white;

    protected Color[]            forColors          = null;

    protected override void OnAwake()
    {
        base.OnAwake();

        if (null == forColors)
        {
            forColors = new Color[]
            {
                BaseColor,BaseColor,BaseColor,BaseColor
            };
        }
    }

    protected override void OnReset()
    {
        base.OnReset();

        forColors = new Color[]
            {
                BaseColor,BaseColor,BaseColor,BaseColor
            };
    }

    /// <summary>
    /// Adds f to alpha and clamps the result to 0..1: 0.8 plus 0.5 gives 1.0, and 0.3 minus 0.5
    /// gives 0.
    /// </summary>
    public void AddAlphaColor(float f)
    {
        float alpha = BaseColor.a;
        alpha = Mathf.Min(Mathf.Max(0.0f, alpha + f), 1.0f);
        BaseColor.a = alpha;
    }

    /// <summary>
    /// Sets alpha to f clamped into 0..1, so 1.5 stores 1.0 and -0.2 stores 0.
    /// </summary>
    public void SetAlphaColor(float f)
    {
        float alpha = BaseColor.a;
        alpha = Mathf.Min(Mathf.Max(0.0f, f), 1.0f);
        BaseColor.a = alpha;
    }

    /// <summary>
    /// Repeats the base geometry and UV pass on the same mesh, then applies the colour.
    /// </summary>
    protected override void OnDraw()
    {
        base.OnDraw();

        MeshFilter m_fil    = ThisFilter;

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

        // If forColors is still null, builds the four-entry array from the current BaseColor.
        if (null == forColors)
        {
            forColors = new Color[]
            {
                BaseColor,BaseColor,BaseColor,BaseColor
            };
        }

        // forColors holds copies of BaseColor taken when the array was built, since Color is a
        // value type; the current BaseColor is passed separately.
        MeshManager.SetMeshColor(m_m, forColors, BaseColor);

        m_fil.mesh = m_m;
    }
}
