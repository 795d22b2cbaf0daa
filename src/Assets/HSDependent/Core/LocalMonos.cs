/*
 * Three small components for touch and sprite display: a button polygon forwards touch-down events
 * to a scene, a notification popup plays its entry animation and closes itself in reverse on
 * input, and a page sets two sprite parts' picture areas at start.
 */
using UnityEngine;

/// <summary>
/// 制作意図模索中remake
/// </summary>
public class HSDSimpleButtonPolygon : LocalSinglePolygon {

    public HSDLocalScene TouchEventTo;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Only Down is forwarded, with the touch index; TouchEventTo must be assigned.
        RegisterTouchProc("MainTouch", (TouchProcessEvent a, int b) => 
        {
            if (a == TouchProcessEvent.Down)
            {
                TouchEventTo.OnTouchPressed(gameObject, b); ;
            }

        });
    }
}

/// <summary>
/// ミニ通知ポップアップ用
/// </summary>
public class SsMessageWindows : LocalMono
{
    public SsSprite ThisSprite;
    public SsAnimation WindowIn;
    public SsAnimation WindowOpened;
    public SsAnimation WindowOut;
    public TextMesh MessageText;

    protected override void OnStart()
    {
        base.OnStart();
        LssProc.SetAnimeSafety(ThisSprite, WindowIn);
        ThisSprite.AnimationFinished = (SsSprite s) =>
        {
            //閉じるやつをセットしないと一生出るぞ
        };
    }

    public bool InputCallback(SsPart hit) {

        MessageText.text = string.Empty;
        ThisSprite.PlayDirection = SsAnimePlayDirection.Reverse;
        // Set before Play so the renderer is hidden once the reversed animation finishes.
        ThisSprite.AnimationFinished = (SsSprite s) =>
        {
            ThisSprite.GetComponent<Renderer>().enabled = false;
        };
        ThisSprite.Play();
        // Returning true stops TouchProcessForRegisteredSs checking further sprites when this is
        // its callback.
        return true;
    }

}


/// <summary>
/// アクティブスキルメニューの画面用
/// </summary>
public class PageComponent : LocalMono
{
    public SsSprite MainSprite;

    protected override void OnStart()
    {
        base.OnStart();
        MainSprite.SetPictAreaTemporary("num", 32, 552);
        MainSprite.SetPictAreaTemporary("num_l01", 768, 72);
    }
}
