/*
 * Describes one solid rectangle in PanelColor to the multi-polygon base class. The one-entry
 * arrays are rebuilt before the base Awake and on each editor update, so the base draws the
 * current inspector values.
 */
using UnityEngine;

public class LocalColorPanel : LocalMultiPolygon
{
    public Color PanelColor;
    public int PanelLeft;
    public int PanelTop;
    public int PanelWidth;
    public int PanelHeight;

    protected override void OnAwake()
    {
		build();
        base.OnAwake();
    }

	void build()
	{
		PolygonsCount = 1;
		// PanelTop is the upper edge, so the Rect origin sits PanelHeight below it; top 100 and
		// height 40 give y 60.
		Polygons = new[]{new Rect(PanelLeft, PanelTop - PanelHeight, PanelWidth, PanelHeight)};
		BaseColors = new[] { PanelColor };
		TextureUVs = MeshManager.Resize(TextureUVs, PolygonsCount, LocalMultiPolygon.unitTexture);
	}

	protected override void OnEditorUpdate ()
	{
		build();
		base.OnEditorUpdate ();
	}

    protected override void OnDraw()
    {
        base.OnDraw();
    }
}
