/*
 * Enemy HP gauge with a base bar and a current bar, in either a normal or a boss layout. OnAwake
 * fixes the two bars' z depths and gives each gauge instance its own z offset through the shared
 * static ZOrderCounter. SetHP then places the gauge and sets the texture and polygon sizes for the
 * current layout before scaling the current bar by ratio.
 */
using UnityEngine;

public class EnemyStatusScript : LocalMono {

    public LocalSinglePolygon HPBase;
    public LocalSinglePolygon HPCurrent;
    /// <summary>
    /// Shared by all instances and never reset here. Each OnAwake moves it by -0.0078125, so the
    /// third gauge created gets an added z of -0.015625.
    /// </summary>
    public static float ZOrderCounter;
     public bool IsBossMode { get; set;}

     private readonly Vector2 normalOffset = new Vector2(-16 , 32);
     private readonly Vector2 bossOffset = new Vector2(-24 , 64);

     protected override void OnAwake()
     {
         base.OnAwake();

         Vector3 local0 = HPBase.transform.localPosition;
         local0.z = -0.001953125f;
         HPBase.transform.localPosition = local0;
         // HPCurrent is placed 0.0009765625 lower in z than HPBase, so the two bars never share a
         // depth.
         local0.z = local0.z - 0.0009765625f;
         HPCurrent.transform.localPosition = local0;

         local0 = transform.localPosition;
         local0.z = local0.z + ZOrderCounter;
         transform.localPosition = local0;
         ZOrderCounter += -0.0078125f;

         IsBossMode = false;

     }

     

     public void SetHP(float ratio)
     {
         


         // Returns without effect if either bar is unassigned.
         if (HPBase == null || HPCurrent ==null)
         {
             return;
         }


         // IsBossMode is read on every call, so it can be changed between calls. The normal branch
         // sets only the left and top values, so sizes and the x offset set by the boss branch
         // stay in place after switching back.
         if (!IsBossMode)
         {

             transform.SetLocalPosition2D(normalOffset);

             HPBase.TextureLeft = 736;
             HPBase.TextureTop = 88;
             HPBase.SetDirtyFlag();


             HPCurrent.TextureLeft = 736;
             HPCurrent.TextureTop = 96;
             HPCurrent.RatioRight = ratio;
             HPCurrent.SetDirtyFlag();
         }
         else
         {
             // Boss用
             transform.SetLocalPosition2D(bossOffset);

             HPBase.TextureLeft = 1024 - 64;
             HPBase.TextureWidth = 64;
             HPBase.PolygonWidth = 64;
             HPBase.TextureTop = 56;
             HPBase.TextureHeight = 16;
             HPBase.PolygonHeight = 16;
             HPBase.SetDirtyFlag();

             HPCurrent.SetLocalPositionX(14);
             HPCurrent.TextureLeft = 976;
             HPCurrent.TextureWidth = 48;
             HPCurrent.PolygonWidth = 48;
             HPCurrent.TextureTop = 72;
             HPCurrent.TextureHeight = 8;
             HPCurrent.PolygonHeight = 8;
             HPCurrent.RatioRight = ratio;
             HPCurrent.SetDirtyFlag();

         }
         
     }
}
