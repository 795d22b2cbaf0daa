/*
 * Registers a MainTouch handler on awake that reports this cell's CellIndex to EventSendToTarget
 * on touch-down only; other touch phases are ignored.
 */
using UnityEngine;

public class CharaSelInputBase : LocalMono {
    public CharaSelBase EventSendToTarget;
    public int CellIndex;
    protected override void OnAwake() {
        base.OnAwake();
        RegisterTouchProc("MainTouch", (a, b) => {
            if ( a != TouchProcessEvent.Down ) return;
            EventSendToTarget.OnCharaCellTouched(CellIndex);
        });
    }
}
