/*
 * A display cell that shows an item icon inside a frame, forwards its touches to an optional
 * receiver, and picks its frame graphic by moving a texture offset.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;

// ================================================================================================
// 共通コンポーネント
// ================================================================================================

public class EquipItemCellBase : LocalMono
{
    public LocalMono EventSendTo;
    public LocalSinglePolygon ItemIcon;
    public LocalSinglePolygon FrameIcon;
    public LocalSinglePolygon FocusIcon;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Without a receiver no touch handler is registered, so the cell stays display-only.
        if (EventSendTo != null)
        {
            this.RegisterTouchProc("MainTouch", (TouchProcessEvent a, int b) => {
                EventSendTo.OnTouched(this.gameObject, a, b);
            });
        }
    }


    public void SetEmpty ()
    {
        this.FrameIcon.SetGameObjectActive (false);
        this.ItemIcon.SetGameObjectActive (false);
    }

    public void SetChildrenActive (bool b)
    {
        // 共通
        this.FrameIcon.SetGameObjectActive (b);
        this.ItemIcon.SetGameObjectActive (b);
    }

    public void SetCellFrame (int n)
    {
        // Each frame variant sits 96 further along from 640; for example n = 2 gives 640 + 192 =
        // 832, after which the polygon is flagged dirty.
        this.FrameIcon.TextureLeft = 640 + (n * 96);
        this.FrameIcon.SetDirtyFlag ();
    }

    public void SetIcon (string path)
    {
    }
}
