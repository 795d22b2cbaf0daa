/*
 * Finds a tutorial animation by resource name among the assets held in TutorialObjects.
 */
using UnityEngine;
using System;

[Serializable]
public class TutorialMaster:ScriptableObject
{
    public SsAnimation[] TutorialObjects;
    public SsAnimation GetAnimation(string resource)
    {
        foreach (var param in TutorialObjects)
        {
            // This is a suffix test on OriginalPath, so "intro" matches both ".../intro.ssax" and
            // ".../xintro.ssax". The first match wins, and null is returned if none match.
            if (param.OriginalPath.EndsWith( string.Format("{0}.ssax" ,resource)))
            {
                return param;
            }
        }
        return null;
    }
}
