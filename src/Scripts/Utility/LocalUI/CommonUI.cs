/*
 * Builds a dialog object at run time and plays its window animation once.
 */
using UnityEngine;

public class CommonUI
{
  public static void PlayCommonDialog(Transform parent)
  {
    var dialogObject = new GameObject();
    
    dialogObject.transform.parent = parent;
    
    
    // Local z -800 relative to the given parent.
    dialogObject.transform.localPosition = new Vector3(0,0,-800);
    
    dialogObject.AddComponent<LocalMono>();
    var sssprite = dialogObject.AddComponent<SsSprite>();
    // Loaded by name from a Resources folder.
    var ssa = Resources.Load<SsAnimation>("window_ssa");
    sssprite.Animation = ssa;
    // The frame is reset to the start before Play, so the animation plays forward one time from
    // its beginning.
    sssprite.AnimFrame = sssprite.StartFrame;
    sssprite.PlayDirection = SsAnimePlayDirection.Forward;
    sssprite.PlayCount = 1;
    sssprite.Play();
  }
}
