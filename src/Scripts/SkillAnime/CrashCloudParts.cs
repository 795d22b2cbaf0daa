/*
 * Makes a short-lived cloud sprite that spins, shrinks and fades by a fixed step each frame, then
 * removes itself from the stage's frame actions and releases itself.
 */
using UnityEngine;

/** [CrashCloud]クラウドパーツ
  */
public class CrashCloudParts : DEGameObject {
  public LocalSinglePolygonColored TheSprite;
  private int frame;

	protected override bool startOnRestart {
		get {
      return true;
		}
	}
  public override int Priority
  {
    get
    {
      return 7;
    }
  }

	protected override void OnStart() {
		base.OnStart();
    
    frame = 0;
    TheSprite.Set2DAngle(0f);
    TheSprite.Set2DScale(2f);
    // Reset on each start, and startOnRestart returning true lets this reset also run on a
    // restart.
    TheSprite.SetAlphaColor(0.375f);
   }
    
    public override void OnFrame()
    {
      base.OnFrame();
      
      // Frames 0 to 8 animate, which is nine steps and a turn of -67.5 in total, and the tenth
      // call unregisters the sprite.
      if (frame > 8)
      {
        theStage.UnregisterActionInFrame(this);
        ReleaseOnLastUpdate();
        return;
      }
      
      TheSprite.Rotate2D(-7.5f);
      TheSprite.MultiLocalScale2D(0.96875f);
      TheSprite.AddAlphaColor(-0.0625f);
      TheSprite.SetDirtyFlag();

      frame++;
      
    }
}
