/*
 * Draws the player HP gauge by giving a base bar and a current bar fixed texture origins and
 * scaling the current bar's right edge by ratio.
 */
using UnityEngine;

public class CharaStatusScript : LocalMono {

    public LocalSinglePolygon HPBase;
    public LocalSinglePolygon HPCurrent;

    public void SetHP(float ratio)
    {
        HPBase.TextureLeft = 736;
        HPBase.TextureTop = 88;
        HPBase.SetDirtyFlag();

        HPCurrent.TextureLeft = 736;
        HPCurrent.TextureTop = 96;
        // Any ratio above 0.9 shows as full, so 0.95 is drawn as 1.0.
        if (ratio > 0.9f)
        {
            ratio = 1.0f;
        }
        HPCurrent.RatioRight = ratio;
        HPCurrent.SetDirtyFlag();
    }
}
