/*
 * Sends "MainTouch" events to a scene, together with this object.
 */
using UnityEngine;

/** TouchSprite
  */
public class TouchObject : LocalMono {

  public LocalScene TouchEventTo;

  protected override void OnAwake()
  {
    base.OnAwake();
    RegisterTouchProc("MainTouch", new System.Action<TouchProcessEvent, int>(
      (a,b) =>
      {
        // With no target, touches are dropped.
        if (this.TouchEventTo == null) { return; }
        this.TouchEventTo.OnTouched(this.gameObject, a, b);
      }
    ));
  }
}
