/*
 * Drives a character selector in a test scene: menu button touches go to default menu handling
 * with the fader, and each player update advances the selector before MainTouch single-tap
 * processing through the UI camera.
 */
using UnityEngine;

public class TestCharaSelectScene : LocalScene {
    public Camera UICamera;
    public CommonFader Fader;
    public GlobalMenuRoot MenuRoot;
    public CharaSelectorRoot croot;

    protected override void OnAwake() {
        base.OnAwake();
        MenuRoot.OnMenuButtonTouched = (n, tpe) => {
            GlobalMenuRoot.DefaultMenuProcess(Fader, tpe, n);
        };
    }

    protected override void OnPlayerUpdate() {
        base.OnPlayerUpdate();
        croot.OnFrame();

        TouchProcess2DOrderedSingleTap("MainTouch", new [] {UICamera});
    }
}
