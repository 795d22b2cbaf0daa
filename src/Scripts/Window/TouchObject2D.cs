/*
 * Sends "MainTouch" events to the scene, including the touch position.
 */
using UnityEngine;

/** TouchSprite
  */
public class TouchObject2D : LocalMono {

  public LocalScene TouchEventTo;

  protected override void OnAwake()
  {
    base.OnAwake();
    RegisterPointTouchProc("MainTouch",
      (a,b,pos) =>
      {
        TouchEventTo.OnTouchedWithPos(this.gameObject, a, b, pos);
      }
    );
  }
}
