/*
 * Holds the fader, anchors, global menu, item list and two buttons, plus a private three-value
 * state; no behaviour is defined here.
 */
using UnityEngine;

//合成シーン、プレイヤーからアイテム選択させ、合成させる
public class ItemGouseiScene : HSDLocalScene
{
    public CommonFader Fader;
    public LocalAnchorPoints GUIAnchor;

    //---UIパーツ関係
    public GlobalMenuRoot GMenu;

    public GouseiItemCellList ItemList;

    public GameObject GouseiButton;
    public GameObject CancelButton;

    LocalState state;
    enum LocalState
    {
        None,
        FadeIn,
        Playing,
    }
}
