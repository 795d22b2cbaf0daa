/*
 * Helpers for table assets. They read a downloaded table through the scene, read the first asset
 * of a WWW bundle, and map a bundle URL to a file under the Local folder of streaming assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class LocalAsset
{
    public const bool UserTableStreamingAssets = false;

    public static string DebugLocalStreamingAssetsPath =>
        Path.Combine(Application.streamingAssetsPath, "Local");

    public static List<List<string>> GetLLString(HSDLocalScene scene, string assetBundlePath) => 
        scene.GetDownloadedSOTableAssetAsLLString(assetBundlePath);

    public static string ToDebugLocalStreamingAssetsPath(string str)
    {
        // A query string is cut at the last '?'. For example, dir/table.asset.mobile?3 becomes
        // dir/table.asset.mobile, then table.asset.mobile, then table under the Local folder.
        if (str.Contains("?"))
        {
            str = str.Substring(0, str.LastIndexOf('?'));
        }
        int index = str.LastIndexOf('/');
        str = str.Substring(index + 1);
        if (str.Contains(".asset.mobile"))
        {
            str = str.Substring(0, str.Length - ".asset.mobile".Length);
        }
        else
        {
            // Without .asset.mobile the last seven characters are removed, so the name must end in
            // .mobile.
            str = str.Substring(0, str.Length - ".mobile".Length);
        }
        return Path.Combine(DebugLocalStreamingAssetsPath, str);
    }

    public static string ToFirstAssetsAsStringLocal(this WWW www) => 
        www.assetBundle.GetFirstAssetAsString();
}
