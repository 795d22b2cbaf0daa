// Stand-in for SpriteStudio's sprite component (SsSprite, the game's modified copy of the runtime): it plays an
// SsAnimation (frame, range, direction, play count, the finished callback), keeps its parts' temporary values,
// visibility, textures, materials and colours, and answers the hit tests from its area in the world. Nothing is
// drawn. Points are world points (the game converts screen points through its camera first). A blank sprite
// (no animation, or an animation without parts, as a scene with missing art loads) has one area: a unit square
// on its transform, the size of its placeholder; a part asked of it by name is a blank cell inside that square.
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SsSprite : MonoBehaviour
{
    public delegate void AnimationCallback(SsSprite sprite);

    /// Called when the play count is used up (PlayCount 0 plays for ever and never calls it).
    [NonSerialized] public AnimationCallback AnimationFinished;

    [SerializeField] SsAnimation _animation;
    [SerializeField] int _playCount;
    [SerializeField] SsAnimePlayDirection _playDirection;
    /// Parts a tap reaches while hidden (the scene's art keeps a button under them, e.g. an empty slot's).
    [SerializeField] string[] _tappedHidden = new string[0];

    float frame, startFrame;
    float? endFrame;                            // null: the animation's last frame
    bool playing = true, paused, back;          // sprites play from the start, as placed in a scene
    int loops;
    SsAnimation builtFor;
    readonly List<SsPart> parts = new List<SsPart>();

    public SsAnimation Animation
    {
        get { return _animation; }
        set
        {
            _animation = value;
            startFrame = 0; endFrame = null; frame = 0; loops = 0; back = false;
            BuildParts();
        }
    }

    public float AnimFrame { get { return frame; } set { frame = value; } }
    public float StartFrame { get { return startFrame; } set { startFrame = value; } }
    public float EndFrame
    {
        get { return endFrame ?? (_animation != null ? _animation.EndFrame : 0); }
        set { endFrame = value; }
    }
    public int PlayCount { get { return _playCount; } set { _playCount = value; } }
    public SsAnimePlayDirection PlayDirection { get { return _playDirection; } set { _playDirection = value; back = false; } }
    public bool ForceUseAssignedColorValue { get; set; }

    // kept state, read by nothing in the game but there to be seen
    public Texture MainTexture { get; private set; }
    public Material Material { get; private set; }
    public Vector2 TextureOffset { get; private set; }
    public Color? VertexColor { get; private set; }
    public string BoundTestMode { get; private set; }   // "hit", "col" or null, as last set
    public IList<SsPart> Parts { get { return CurrentParts().AsReadOnly(); } }

    // ---- play ----

    public void Play()
    {
        if (playing) return;
        playing = true; loops = 0; back = false;
    }
    public void Pause() { playing = false; }
    public void SetPause(bool pause) { paused = pause; }
    public bool IsPlaying() { return playing && !paused; }
    public bool IsLastFrame()
    {
        return PlayDirection == SsAnimePlayDirection.Reverse || back ? frame <= StartFrame : frame >= EndFrame;
    }

    /// Plays once from the start of the direction, then calls back (once).
    public void PlayOnce(Action onFinished)
    {
        PlayCount = 1;
        frame = PlayDirection == SsAnimePlayDirection.Reverse ? EndFrame : StartFrame;
        AnimationCallback once = null;
        once = s =>
        {
            if (AnimationFinished == once) AnimationFinished = null;
            if (onFinished != null) onFinished();
        };
        AnimationFinished = once;
        playing = false;
        Play();
    }

    /// Back to the animation's whole range.
    public void ResetAnimationFrames()
    {
        startFrame = 0; endFrame = null; loops = 0; back = false;
        UpdateAlways();
    }

    /// Brings the shown frame up to date now, playing or not (the frame kept inside the range).
    public void UpdateAlways()
    {
        if (frame > EndFrame) frame = EndFrame;
        if (frame < StartFrame) frame = StartFrame;
    }

    /// Stops on the end frame and shows it.
    public void SetForceStopUpdateAlwaysAtEndFrame()
    {
        playing = false;
        frame = EndFrame;
        UpdateAlways();
    }

    void Update() { Advance(Time.deltaTime); }

    internal void Advance(float dt)
    {
        if (!playing || paused || _animation == null) return;
        float step = dt * (_animation.FPS > 0 ? _animation.FPS : 30);
        float start = StartFrame, end = EndFrame, len = Math.Max(1f, end - start + 1);
        bool done = false;
        switch (PlayDirection)
        {
            case SsAnimePlayDirection.Forward:
                frame += step;
                while (frame >= end + 1)
                {
                    if (LoopDone()) { frame = end; done = true; break; }
                    frame -= len;
                }
                break;
            case SsAnimePlayDirection.Reverse:
                frame -= step;
                while (frame < start)
                {
                    if (LoopDone()) { frame = start; done = true; break; }
                    frame += len;
                }
                break;
            case SsAnimePlayDirection.RoundTrip:
                frame += back ? -step : step;
                for (int guard = 0; guard < 1000 && !done && (frame > end || frame < start); guard++)
                {
                    if (!back) { frame = end - (frame - end); back = true; continue; }
                    if (LoopDone()) { frame = start; done = true; break; }
                    frame = start + (start - frame); back = false;
                }
                if (end <= start && !done) frame = start;
                break;
        }
        if (!done) return;
        playing = false;
        var cb = AnimationFinished;
        if (cb != null) cb(this);
    }

    bool LoopDone()
    {
        loops++;
        return PlayCount > 0 && loops >= PlayCount;
    }

    // ---- parts ----

    void BuildParts()
    {
        builtFor = _animation;
        parts.Clear();
        if (_animation == null || _animation.PartList == null) return;
        foreach (var r in _animation.PartList) if (r != null) parts.Add(new SsPart(this, r));
    }

    List<SsPart> CurrentParts()
    {
        if (!ReferenceEquals(builtFor, _animation) || (_animation == null && parts.Count > 0)) BuildParts();
        return parts;
    }

    /// The part of that name in the animation, or null. A blank sprite (no parts: its art is missing) makes a
    /// blank part for each name asked for, each in a cell of its own within the sprite's square (a 16 x 16 grid),
    /// so that the game's part hit tests find the part that was tapped (the player aims at GetCenterOfPart).
    public SsPart GetPart(string name)
    {
        foreach (var p in CurrentParts()) if (p.Name == name) return p;
        if (parts.Count > 0 || string.IsNullOrEmpty(name)) return null;
        foreach (var p in blankParts) if (p.Name == name) return p;
        int n = blankParts.Count % 256;
        var res = new SsPartRes
        {
            Name = name, Size = new Vector2(1f / 16, 1f / 16),
            PosXValues = new[] { new SsKeyFrame { Value = -0.5f + (n % 16 + 0.5f) / 16 } },
            PosYValues = new[] { new SsKeyFrame { Value = 0.5f - (n / 16 + 0.5f) / 16 } },
        };
        var part = new SsPart(this, res);
        blankParts.Add(part);
        return part;
    }
    readonly List<SsPart> blankParts = new List<SsPart>();

    internal SsPart PartFor(SsPartRes res)
    {
        foreach (var p in CurrentParts()) if (ReferenceEquals(p._res, res)) return p;
        return null;
    }

    public bool IsPartActive(string name)
    {
        var p = GetPart(name);
        return p != null && p.IsVisible;
    }

    /// The part's centre in the world; the sprite's own position when it has no such part.
    public Vector2 GetCenterOfPart(string name)
    {
        var p = GetPart(name);
        return p != null ? (Vector2)p.GetCenterPoint() : (Vector2)transform.position;
    }

    public void SetForceVisible(string name, bool visible) { var p = GetPart(name); if (p != null) p.forceVisible = visible; }
    public void ResetForceVisible(string name) { var p = GetPart(name); if (p != null) p.forceVisible = null; }
    public void SetForceInvisibleState(string name, bool invisible) { var p = GetPart(name); if (p != null) p.forceInvisible = invisible; }
    public void SetPartsVisible(bool visible, params string[] names) { foreach (var n in names) SetForceVisible(n, visible); }

    public void SetHideFlagTemporary(string name, int key, bool hide) { var p = GetPart(name); if (p != null) p.hide[key] = hide ? 1f : 0f; }
    public void SetHideFlagAllFrameTemporary(string name, bool hide) { var p = GetPart(name); if (p != null) SsPart.SetAll(p.hide, p._res.HideValues, hide ? 1f : 0f); }
    public void SetScaleXTemporary(string name, int key, float scale) { var p = GetPart(name); if (p != null) p.scaleX[key] = scale; }
    public void SetScaleXAllFrameTemporary(string name, float scale) { var p = GetPart(name); if (p != null) SsPart.SetAll(p.scaleX, p._res.ScaleXValues, scale); }
    public void SetPosXTemporary(string name, int key, float x) { var p = GetPart(name); if (p != null) p.posX[key] = x; }
    public void SetPosTemporary(string name, int key, float x, float y)
    {
        var p = GetPart(name);
        if (p == null) return;
        p.posX[key] = x; p.posY[key] = y;
    }

    // picture areas: the part's cell in the texture
    public void SetPictAreaTemporary(string name, int x, int y) { var p = GetPart(name); if (p != null) p.SetPictPosition(x, y); }
    public void SetPictAreaTemporary(string name, int left, int top, int right, int bottom) { var p = GetPart(name); if (p != null) p.SetPictRect(left, top, right - left, bottom - top); }
    /// A digit cut from a row of digits each `size` wide starting at (left, top).
    public void SetPictAreaTemporaryForDigit(string name, int left, int top, int size, int digit) { SetPictAreaTemporary(name, left + size * digit, top); }
    /// As ForDigit; a negative digit (a trimmed leading zero) hides the part.
    public void SetPictAreaTemporaryForTrimmedDigit(string name, int left, int top, int size, int digit)
    {
        SetHideFlagAllFrameTemporary(name, digit < 0);
        if (digit >= 0) SetPictAreaTemporaryForDigit(name, left, top, size, digit);
    }
    /// The n-th cell of a row of w x h cells starting at (x, y).
    public void SetPictAreaTemporaryForUnitRepeatX(string name, int x, int y, int w, int h, int n) { var p = GetPart(name); if (p != null) p.SetPictRect(x + w * n, y, w, h); }

    // textures, materials, colours
    public void SetNewTexture(string name, Texture tex) { var p = GetPart(name); if (p != null) p.SetNewTexture(tex); }
    public void SetNewTextureIfNotNull(string name, Texture tex) { var p = GetPart(name); if (p != null) p.SetNewTextureIfNotNull(tex); }
    public void SetTextureToAllMaterial(Texture tex) { MainTexture = tex; }
    public void SetTextureOffset(int x, int y) { TextureOffset = new Vector2(x, y); }
    public void ChangeAllMaterial(Material mat)
    {
        Material = mat;
        foreach (var p in CurrentParts()) p.Material = mat;
    }
    public void ChangeMaterialAndSetNewSize(string name, Material mat) { var p = GetPart(name); if (p != null) p.ChangeMaterialAndSetNewSize(mat); }
    public void SetAllPartsVertexColor(Color c)
    {
        VertexColor = c;
        foreach (var p in CurrentParts()) p.VertexColor = c;
    }
    public void SetPartsVertexColor(string name, Color c) { var p = GetPart(name); if (p != null) p.VertexColor = c; }

    // ---- hit tests (world points, z ignored) ----

    struct Area
    {
        public string Name; public SsPart Part; public Vector3 A, B, D;   // corners (min,min), (max,min), (min,max)
        public bool Contains(Vector3 p)
        {
            float ux = B.x - A.x, uy = B.y - A.y, vx = D.x - A.x, vy = D.y - A.y, dx = p.x - A.x, dy = p.y - A.y;
            float det = ux * vy - uy * vx;
            if (det == 0) return false;
            float s = (dx * vy - dy * vx) / det, t = (ux * dy - uy * dx) / det;
            return s >= 0 && s <= 1 && t >= 0 && t <= 1;
        }
        public Rect Aabb()
        {
            var c = B + D - A;
            float x0 = Math.Min(Math.Min(A.x, B.x), Math.Min(c.x, D.x)), x1 = Math.Max(Math.Max(A.x, B.x), Math.Max(c.x, D.x));
            float y0 = Math.Min(Math.Min(A.y, B.y), Math.Min(c.y, D.y)), y1 = Math.Max(Math.Max(A.y, B.y), Math.Max(c.y, D.y));
            return Rect.MinMaxRect(x0, y0, x1, y1);
        }
    }

    Area AreaOf(string name, SsPart part, Vector2 center, Vector2 size)
    {
        float hx = size.x * 0.5f, hy = size.y * 0.5f;
        var t = transform;
        return new Area
        {
            Name = name, Part = part,
            A = t.TransformPoint(new Vector3(center.x - hx, center.y - hy, 0)),
            B = t.TransformPoint(new Vector3(center.x + hx, center.y - hy, 0)),
            D = t.TransformPoint(new Vector3(center.x - hx, center.y + hy, 0)),
        };
    }
    Area PartArea(SsPart p) { return AreaOf(p.Name, p, p.LocalCenter, p.LocalSize); }
    Area BlankArea() { return AreaOf(gameObject.name, null, Vector2.zero, Vector2.one); }

    bool Live { get { return this && gameObject != null && gameObject.activeInHierarchy; } }
    bool Shown
    {
        get
        {
            if (!Live) return false;
            var r = GetComponent<Renderer>();
            return r == null || r.enabled;
        }
    }

    /// What a touch can hit: the shown parts (not the bounding ones), or the blank square.
    List<Area> InputAreas()
    {
        var res = new List<Area>();
        if (!Shown) return res;
        var ps = CurrentParts();
        if (ps.Count == 0) { res.Add(BlankArea()); return res; }
        foreach (var p in ps) if (!p._res.IsBound && p.IsVisible) res.Add(PartArea(p));
        return res;
    }

    /// What collides: the shown bounding parts, else the shown parts, else (no parts) the blank square.
    List<Area> BoundAreas()
    {
        var res = new List<Area>();
        if (!Live) return res;
        var ps = CurrentParts();
        if (ps.Count == 0) { res.Add(BlankArea()); return res; }
        foreach (var p in ps) if (p._res.IsBound && p.IsVisible) res.Add(PartArea(p));
        if (res.Count == 0) foreach (var p in ps) if (p.IsVisible) res.Add(PartArea(p));
        return res;
    }

    SsPart HitPart(Vector3 pos, string name)
    {
        if (!Shown) return null;
        var p = GetPart(name);
        return p != null && (p.IsVisible || Array.IndexOf(_tappedHidden, name) >= 0) && PartArea(p).Contains(pos) ? p : null;
    }

    public bool CheckPointForInput(Vector3 pos)
    {
        foreach (var a in InputAreas()) if (a.Contains(pos)) return true;
        return false;
    }
    public bool CheckPointForInput(Vector3 pos, string partName) { return HitPart(pos, partName) != null; }

    /// The first of the named parts under the point, or null.
    public string CheckPointForInputPartsName(Vector3 pos, params string[] partNames)
    {
        foreach (var n in partNames) if (HitPart(pos, n) != null) return n;
        return null;
    }
    /// Whether one of the named parts is under the point; order = its place in the list from 1 (0 if none).
    public bool CheckPointForInputPartsOut(out int order, Vector3 pos, params string[] partNames)
    {
        for (int i = 0; i < partNames.Length; i++)
            if (HitPart(pos, partNames[i]) != null) { order = i + 1; return true; }
        order = 0;
        return false;
    }
    /// The name of the first shown part under the point (a blank sprite's square: its object's name), or null.
    public string GetFirstHitForInput(Vector3 pos)
    {
        foreach (var a in InputAreas()) if (a.Contains(pos)) return a.Name;
        return null;
    }
    public SsPart GetSsPartContainsPointForPartsIgnoreZ(Vector3 pos)
    {
        foreach (var a in InputAreas()) if (a.Part != null && a.Contains(pos)) return a.Part;
        return null;
    }
    public Func<Vector3, bool> CheckProcForPart(string partName) { return pos => CheckPointForInput(pos, partName); }
    public Func<Vector3, bool> CheckProcForParts(string[] partNames) { return pos => CheckPointForInputPartsName(pos, partNames) != null; }

    /// Whether a circle of the radius around the object's position touches this sprite's collision area.
    public bool ContainsPointIgnoreZ(GameObject point, float radius)
    {
        if (point == null) return false;
        var c = point.transform.position;
        foreach (var a in BoundAreas())
        {
            var r = a.Aabb();
            float dx = Math.Max(Math.Max(r.xMin - c.x, 0), c.x - r.xMax), dy = Math.Max(Math.Max(r.yMin - c.y, 0), c.y - r.yMax);
            if (dx * dx + dy * dy <= radius * radius) return true;
        }
        return false;
    }

    public bool IntersectsByBoundingPartsIgnoreZByAABB(SsSprite other)
    {
        Vector3 a, b, c, d; string n1, n2;
        return IntersectsByBoundingPartsIgnoreZByAABB(other, out a, out b, out c, out d, out n1, out n2);
    }
    /// The first pair of collision areas whose bounding boxes overlap: their left-top and right-bottom corners
    /// (this sprite's, then the other's) and names (a blank sprite's area is named after its object).
    public bool IntersectsByBoundingPartsIgnoreZByAABB(SsSprite other, out Vector3 mineLeftTop, out Vector3 mineRightBottom,
        out Vector3 otherLeftTop, out Vector3 otherRightBottom, out string mineName, out string otherName)
    {
        mineLeftTop = mineRightBottom = otherLeftTop = otherRightBottom = Vector3.zero;
        mineName = otherName = null;
        if (other == null) return false;
        var theirs = other.BoundAreas();
        foreach (var m in BoundAreas())
        {
            var mr = m.Aabb();
            foreach (var o in theirs)
            {
                var oa = o.Aabb();
                if (mr.xMin > oa.xMax || oa.xMin > mr.xMax || mr.yMin > oa.yMax || oa.yMin > mr.yMax) continue;
                mineLeftTop = new Vector3(mr.xMin, mr.yMax, m.A.z); mineRightBottom = new Vector3(mr.xMax, mr.yMin, m.A.z);
                otherLeftTop = new Vector3(oa.xMin, oa.yMax, o.A.z); otherRightBottom = new Vector3(oa.xMax, oa.yMin, o.A.z);
                mineName = m.Name; otherName = o.Name;
                return true;
            }
        }
        return false;
    }

    // which bounding parts the game means to test with; kept (the stand-in's collision area is the same for all)
    public void SetHitTestBoundPart() { BoundTestMode = "hit"; }
    public void SetColTestBoundPart() { BoundTestMode = "col"; }
    public void ResetBoundPart() { BoundTestMode = null; }
}
