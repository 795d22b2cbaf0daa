/*
 * Holds the asset references for one SAId as a ScriptableObject, and loads one from Resources by
 * its number.
 */
using UnityEngine;

public class SAAssets : ScriptableObject
{
    public int SAId;
    public Texture2D IconImage;
    public SsAnimation CharFinish;
    public SsAnimation FinishEffect;
    public SsAnimation ShieldFinish;
    public SsAnimation WeaponFinish;
    public int FramesRequired;
    public GameObject[] ExtraParticlesPrefab;

    public static SAAssets LoadSAAssetsFromResources(int said)
    {
        // The id is zero-padded to two digits: said 3 gives "SAData/SA03" and 123 gives
        // "SAData/SA123". Resources.Load returns null when nothing is at that path.
        var path = string.Format("SAData/SA{0:D2}", said);
        return Resources.Load<SAAssets>(path);
    }
}
