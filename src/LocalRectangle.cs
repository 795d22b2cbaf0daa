/*
 * Outlines a rectangle with four bars, each one unit thick, in RectColor. The bars are built into
 * the multi-polygon arrays before base Awake and again on each editor update.
 */
using UnityEngine;

public class LocalRectangle : LocalMultiPolygon
{
    public Color RectColor;
    public int BorderLeft;
    public int BorderTop;
    public int BorderWidth;
    public int BorderHeight;

    protected override void OnAwake()
    {
		build();
        base.OnAwake();
    }

	void build()
	{
		PolygonsCount = 4;
		// The bars are top, bottom, left and right; with left 0, top 10, width 5 and height 10,
		// the top bar spans y 9 to 10 and the right bar starts at x 4.
		Polygons = new[]{new Rect(BorderLeft, BorderTop - 1, BorderWidth, 1),
			new Rect(BorderLeft, BorderTop - BorderHeight, BorderWidth, 1),
			new Rect(BorderLeft, BorderTop - BorderHeight, 1, BorderHeight),
			new Rect(BorderLeft + BorderWidth -1, BorderTop - BorderHeight, 1, BorderHeight)};
		BaseColors = new [] { RectColor, RectColor, RectColor, RectColor };
		TextureUVs = MeshManager.Resize(TextureUVs, PolygonsCount, LocalMultiPolygon.unitTexture);
	}

	protected override void OnEditorUpdate ()
	{
		build ();
		base.OnEditorUpdate ();
	}

	protected override void OnDraw()
    {
        base.OnDraw();
    }
}
