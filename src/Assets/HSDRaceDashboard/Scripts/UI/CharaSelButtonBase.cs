/*
 * Registers a MainTouch handler on awake that forwards each touch event and button to
 * EventSendToTarget.OnTouched, with this game object as the source.
 */
using UnityEngine;

public class CharaSelButtonBase : LocalMono {
    public CharaSelBase EventSendToTarget;
    protected override void OnAwake() {
        base.OnAwake();
        RegisterTouchProc("MainTouch", (a, b) => {
            EventSendToTarget.OnTouched(gameObject, a, b);
        });
    }
}
