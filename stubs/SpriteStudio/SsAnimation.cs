// Stand-in for SpriteStudio's animation asset (SsAnimation, exported from a .ssax file) and its part data
// (SsPartRes with key frames). The art is not here: an asset keeps the frame range, the speed and the parts'
// key values the runtime plays; a blank asset (as a scene with missing art loads) has one frame and no parts.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SsAnimation : ScriptableObject
{
    public string OriginalPath = "";           // the .ssax file the asset was made from
    public int FPS = 30;
    public int EndFrame;                        // the last frame (frames run 0..EndFrame)
    public SsPartRes[] PartList = new SsPartRes[0];
    public Texture Texture;                     // the image the parts are cut from

    public void ReplaceTexture(Texture tex) { Texture = tex; }
}

public enum SsAnimePlayDirection { Forward, Reverse, RoundTrip }

/// A key of a part's value: from frame Time on (up to the next key) the value is Value.
[Serializable]
public class SsKeyFrame
{
    public int Time;
    public float Value;
}

/// One part of an animation. Pos/scale keys are linear between keys; a hide key holds until the next one.
/// The geometry is in the sprite's local units: a rectangle of Size centred at the part's position.
[Serializable]
public class SsPartRes
{
    public string Name = "";
    public bool IsBound;                        // a bounding part (hit/collision area), not drawn
    public Vector2 Size = Vector2.one;
    public Rect PicArea;                        // the part's cell in the texture (x = left, y = top)
    public SsKeyFrame[] PosXValues = new SsKeyFrame[0];
    public SsKeyFrame[] PosYValues = new SsKeyFrame[0];
    public SsKeyFrame[] ScaleXValues = new SsKeyFrame[0];
    public SsKeyFrame[] HideValues = new SsKeyFrame[0];

    /// The part's position at the sprite's current frame (with that sprite's temporary values).
    public float PosX(SsSprite sprite) { return Eval(PosXValues, Over(sprite, 0), sprite.AnimFrame, 0f, false); }
    public float PosY(SsSprite sprite) { return Eval(PosYValues, Over(sprite, 1), sprite.AnimFrame, 0f, false); }

    public void SetScaleXTemporary(SsSprite sprite, int key, float value)
    {
        var p = sprite.PartFor(this);
        if (p != null) p.scaleX[key] = value;
    }

    Dictionary<int, float> Over(SsSprite sprite, int which)
    {
        var p = sprite.PartFor(this);
        if (p == null) return null;
        return which == 0 ? p.posX : p.posY;
    }

    /// The value at a frame: the keys (each replaced by the sprite's temporary value for that key, if set),
    /// linear between keys unless step. No keys: the temporary value of key 0, else the default.
    internal static float Eval(SsKeyFrame[] keys, Dictionary<int, float> over, float frame, float dflt, bool step)
    {
        float Val(int i) { float v; return over != null && over.TryGetValue(i, out v) ? v : keys[i].Value; }
        int n = keys == null ? 0 : keys.Length;
        if (n == 0) { float v; return over != null && over.TryGetValue(0, out v) ? v : dflt; }
        if (frame <= keys[0].Time) return Val(0);
        for (int i = 0; i + 1 < n; i++)
        {
            if (frame >= keys[i + 1].Time) continue;
            if (step) return Val(i);
            float t = (frame - keys[i].Time) / (keys[i + 1].Time - keys[i].Time);
            return Val(i) + (Val(i + 1) - Val(i)) * t;
        }
        return Val(n - 1);
    }
}
