using UnityEngine;

//テキストを表示して押してもらうボタン、SSでやればよかったなあ・・・
public class OptionTextButton : LocalMono
{
    public LocalScene TouchEventTo;

    protected override void OnAwake()
    {
        base.OnAwake();
        RegisterTouchProc("MainTouch", (a, b) =>
            {
                // Every MainTouch is forwarded to TouchEventTo with this button's GameObject as
                // sender.
                TouchEventTo.OnTouched(this.gameObject, a, b);
            });
    }
}
