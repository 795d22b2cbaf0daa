/*
 * Adds a second UV channel to the coloured quad. OnDraw first runs the coloured pass through
 * base.OnDraw, then resizes the mesh and sets the primary UVs again. When a textured material is
 * found, it also writes forUV2 through MeshManager.SetUV2 using UV2XForAlpha. Finally it applies
 * the colour again. OnAwake and OnReset keep forUV2 as a four-entry array that starts at (1, 1)
 * per vertex.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer)), ExecuteInEditMode]
public class LocalSinglePolygonColoredExt : LocalSinglePolygonColored
{
    /// <summary>
    /// Passed to MeshManager.SetUV2 together with forUV2; the Range attribute limits it to 0..1
    /// only in the inspector, so code can assign other values.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float            UV2XForAlpha        = 1.0f;

    /// <summary>
    /// Four-entry template for the second UV channel, created in OnAwake if it is missing and
    /// always rebuilt in OnReset.
    /// </summary>
    protected Vector2[]          forUV2             = null;

    protected override void OnAwake()
    {
        base.OnAwake();

        if (null == forUV2)
        {
            forUV2 = new Vector2[]
            {
                 Vector2.one,Vector2.one,Vector2.one,Vector2.one
            };
        }
    }

    /// <summary>
    /// Resets UV2XForAlpha to 1 along with the inherited defaults.
    /// </summary>
    protected override void OnReset()
    {
        base.OnReset();

        UV2XForAlpha = 1.0f;
        forUV2 = new Vector2[]
            {
                 Vector2.one,Vector2.one,Vector2.one,Vector2.one
            };
    }

    protected override void OnDraw()
    {
        base.OnDraw();

        MeshFilter m_fil    = ThisFilter;

        Mesh        m_m     = m_fil.mesh;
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

                int image_width     = TEX.width;
                int image_height    = TEX.height;

                MeshManager.SetUV(m_m, forUV, image_width, image_height, RatioTextureLeft, RatioTextureTop, RatioTextureWidth, RatioTextureHeight, FlipH, FlipV);

                // The second channel is written only when a textured material is found, inside the
                // same loop as the primary UVs; otherwise it keeps its earlier values.
                MeshManager.SetUV2(m_m, forUV2, UV2XForAlpha);
                break;
            }
        }

        if (null == forColors)
        {
            forColors = new Color[]
            {
                BaseColor,BaseColor,BaseColor,BaseColor
            };
        }

        // Colour is applied after the UV passes, using BaseColor as it is at draw time.
        MeshManager.SetMeshColor(m_m, forColors, BaseColor);

        m_fil.mesh = m_m;
    }
}
