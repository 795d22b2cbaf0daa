/*
 * Sends every "MainTouch" event to TouchEventTo.OnTouched, together with this button's game
 * object.
 */
using UnityEngine;

/** TouchSprite
  */
public class MenuButton : LocalSinglePolygon
{

  public LocalMono TouchEventTo;

  protected override void OnAwake()
  {
    base.OnAwake();
    RegisterTouchProc("MainTouch", new System.Action<TouchProcessEvent, int>(
      (a,b) =>
      {
        TouchEventTo.OnTouched(this.gameObject, a, b);
      }
    ));
  }
}
