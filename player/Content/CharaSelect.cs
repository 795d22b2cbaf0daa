// What the character detail scene (CharaSentaku, root CharaSelectScene) holds beyond its root script's references, as
// far as the game's code needs it: its list of the user's characters (a vertical scroll list of character cells that
// a touch reaches through the UI camera) and the play of the detail's standing image, which the detail's fade in and
// out wait on.
using UnityEngine;

namespace PlayerContent
{
    public static class CharaSelect
    {
        public static void Register()
        {
            // the character list: a cell a character, touched through its collider
            Placeholders.Values["CharaSelectScene.CharSel.Direction"] = PrefabTableViewScrollDirection.Vertical;
            Placeholders.ObjectScripts["CharaListSelectorRoot.Source"] = typeof(CharaListSelectorCell);
            Placeholders.Colliders["CharaSelectScene.CharSel"] = new Vector2(640, 960);
            // the UI camera, through which the list takes touches: a pixel camera at the origin
            Placeholders.Areas["CharaSelectScene.UICamera"] = new Bounds(new Vector3(0, 0, -10), Vector3.one);
            Placeholders.Values["CharaSelectScene.UICamera.orthographicSize"] = Screen.height / 2f;
            // the detail's standing image plays once as it fades in and out
            Placeholders.Values["CharaDetailRoot.CharaMain._playCount"] = 1;
        }
    }
}
