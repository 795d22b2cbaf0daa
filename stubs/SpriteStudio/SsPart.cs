// Stand-in for SpriteStudio's runtime part (SsPart): one part of the animation a sprite plays, with the
// sprite's own temporary values (position, scale, hide keys, picture area), visibility forcing, texture,
// material, vertex colour and alpha. Nothing is drawn; the part's area on the sprite answers the hit tests.
using System.Collections.Generic;
using UnityEngine;

public class SsPart
{
    public readonly SsPartRes _res;
    public readonly SsSprite Sprite;

    // temporary values by key index (see SsPartRes.Eval)
    internal readonly Dictionary<int, float> posX = new Dictionary<int, float>();
    internal readonly Dictionary<int, float> posY = new Dictionary<int, float>();
    internal readonly Dictionary<int, float> scaleX = new Dictionary<int, float>();
    internal readonly Dictionary<int, float> hide = new Dictionary<int, float>();
    internal bool? forceVisible;
    internal bool forceInvisible;
    Rect? pictArea;

    internal SsPart(SsSprite sprite, SsPartRes res) { Sprite = sprite; _res = res; }

    public string Name { get { return _res.Name; } }
    public Texture Texture { get; private set; }
    public Material Material { get; internal set; }
    public Color? VertexColor { get; internal set; }
    public float? Alpha { get; private set; }
    public Rect PictArea { get { return pictArea ?? _res.PicArea; } }

    /// Shown at the sprite's current frame: forced invisible, else forced visible/hidden, else its hide keys.
    public bool IsVisible
    {
        get
        {
            if (forceInvisible) return false;
            if (forceVisible.HasValue) return forceVisible.Value;
            return SsPartRes.Eval(_res.HideValues, hide, Sprite.AnimFrame, 0f, true) == 0f;
        }
    }

    internal Vector2 LocalCenter
    {
        get
        {
            float f = Sprite.AnimFrame;
            return new Vector2(SsPartRes.Eval(_res.PosXValues, posX, f, 0f, false), SsPartRes.Eval(_res.PosYValues, posY, f, 0f, false));
        }
    }
    internal Vector2 LocalSize
    {
        get { return new Vector2(_res.Size.x * SsPartRes.Eval(_res.ScaleXValues, scaleX, Sprite.AnimFrame, 1f, false), _res.Size.y); }
    }

    /// The part's centre in the world.
    public Vector3 GetCenterPoint() { return Sprite.transform.TransformPoint(LocalCenter); }

    public void SetNewTexture(Texture tex) { Texture = tex; }
    public void SetNewTextureIfNotNull(Texture tex) { if (tex != null) Texture = tex; }
    public void ChangeMaterialAndSetNewSize(Material mat) { Material = mat; }
    public void ForceAlpha(float alpha) { Alpha = alpha; }

    internal void SetPictPosition(int x, int y) { var r = PictArea; pictArea = new Rect(x, y, r.width, r.height); }
    internal void SetPictRect(int x, int y, int w, int h) { pictArea = new Rect(x, y, w, h); }
    public void SetPictAreaTemporary(SsSprite sprite, int left, int top, int right, int bottom) { SetPictRect(left, top, right - left, bottom - top); }

    /// Sets a temporary value for every key (key 0 when the part has none).
    internal static void SetAll(Dictionary<int, float> over, SsKeyFrame[] keys, float value)
    {
        int n = keys == null || keys.Length == 0 ? 1 : keys.Length;
        for (int i = 0; i < n; i++) over[i] = value;
    }
}
