/*
 * Forwards every touch that the base class reports under the "MainTouch" key to TouchEventTo,
 * passing this button's own game object as the source so the receiver can tell which button fired.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;

// ================================================================================================
// 本体
// ================================================================================================

public class EquipButtonEvent : LocalMono
{
    public LocalMono TouchEventTo;

    protected override void OnAwake()
    {
        base.OnAwake();
        RegisterTouchProc("MainTouch", (TouchProcessEvent a, int b) =>
        {
            TouchEventTo.OnTouched(this.gameObject, a, b);
        });
    }
}
