/*
 * Forwards each "MainTouch" touch, with this button's GameObject as sender, to the assigned
 * ItemGouseiScene's OnTouched; the handler is registered during awake.
 */
using UnityEngine;

//アイテム画面や装備のボタンで使うクラス
public class GouseiButton : LocalSinglePolygon
{
    public ItemGouseiScene SceneEventSendTo;

    public GouseiButton() : base()
    {

    }

    protected override void OnAwake()
    {
        base.OnAwake();

        //---画面が登録するタッチイベントはここで
        RegisterTouchProc("MainTouch", (tpe, n) =>
        {
            SceneEventSendTo.OnTouched(this.gameObject, tpe, n);
        });
    }

}
