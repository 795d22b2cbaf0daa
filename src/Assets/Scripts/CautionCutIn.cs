/*
 * Each late update, shows the text only while the sprite's animation frame is 23 to 95 inclusive,
 * and hides it on every other frame.
 */
using UnityEngine;

//警告表示のカットイン
public class CautionCutIn : LocalMono
{
    public SsSprite MainSprite;
    public TextMesh MainText;

    protected override void OnLateUpdate()
    {
        base.OnLateUpdate();

        var c = MainSprite.AnimFrame;

        if (c < 23 || c > 95)
        {
            MainText.gameObject.SetActive(false);
        }
        else
        {
            MainText.gameObject.SetActive(true);
        }
    }
}
