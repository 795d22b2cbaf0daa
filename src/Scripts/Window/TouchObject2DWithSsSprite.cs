/*
 * Blinks a target sprite when it is pressed and passes the touch on only after the blink ends.
 */
using UnityEngine;

public class TouchObject2DWithSsSprite : TouchObject2D {

  public SsSprite ButtonTarget;
  private bool isBlinking  = false;

  /// <summary>
  /// base.OnAwake is not called, so the parent class never registers its own forwarding handler.
  /// </summary>
  protected override void OnAwake()
  {
    isBlinking = false;
    RegisterPointTouchProc("MainTouch",
      (a,b,pos) =>
      {
        // All events are ignored while a blink is running.
        if (isBlinking) { return; }
        if (ButtonTarget != null)
        {
          // Only Down events start a blink, and any other event is dropped while ButtonTarget is
          // set.
          if (a == TouchProcessEvent.Down)
          {
            isBlinking = true;
            LssProc.BlinkSprite(ButtonTarget, this, null, false,
              new System.Action(
                    ()=>
                    {
                      // The Down event and position captured earlier are forwarded once the blink
                      // completes, and the flag is then cleared.
                      TouchEventTo.OnTouchedWithPos(this.gameObject, a, b, pos);
                      isBlinking = false;
                    })
                );
          }
        }
        else
        {
          // When there is no sprite, every event is forwarded at once.
          TouchEventTo.OnTouchedWithPos(this.gameObject, a, b, pos);
        }
      }
    );
  }
}
