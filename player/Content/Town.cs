// What the town (Caravan) and the other menu (Others) hold beyond their root scripts' references, as far as the
// game's code needs it: the sizes of the arrays it indexes, the prefabs it loads, the play counts its windows and
// skits wait on, its two lists (the user's characters, the message box), which scroll vertically, show their cell
// prefab and take touches, and the notice's touch part.
using UnityEngine;

namespace PlayerContent
{
    public static class Town
    {
        public static void Register()
        {
            Placeholders.ArraySizes["SsItemStatsEffectLayer.Cells"] = 15;        // a status: 3 (weapon, shield, accessory); the equip window: a page (15)
            Resources.RegisterPrefab("Prefabs/Tutorial/TutorialTouchGuide", typeof(SsSprite));   // the finger that shows where to tap
            // the login bonus window and the skit's screen effect play once and tell when they end
            Placeholders.Values["LoginBonusComponent.MainSprite._playCount"] = 1;
            Placeholders.Values["LoginBonusComponent.StampEffect._playCount"] = 1;
            Placeholders.Values["CharaAndBaloon.CineScreenEffect._playCount"] = 1;
            Placeholders.Values["CharaDetailRoot.CharaMain._playCount"] = 1;     // the character detail's fade in and out
            // the character detail's passive skills belong to the scene they sit in
            Placeholders.UpLinks.Add("PassiveSkillRootComponent.scene");

            // the character list: hidden until the town opens it (it needs the scene first), a cell a character, touched
            // through its collider
            Placeholders.Inactive.Add("CaravanScene.CharSel");
            Placeholders.Values["CaravanScene.CharSel.Direction"] = PrefabTableViewScrollDirection.Vertical;
            Placeholders.ObjectScripts["CharaSelectorRoot.Source"] = typeof(CharaSelScrollCell);
            Placeholders.Colliders["CaravanScene.CharSel"] = new Vector2(640, 960);
            // the notice's touch part (by the signboard): a touch object that tells the town it was touched
            Placeholders.SceneObjectScripts["CaravanScene.OshiraseTouchPart"] = typeof(TouchObject);
            Placeholders.UpLinks.Add("TouchObject.TouchEventTo");
            Placeholders.Colliders["CaravanScene.OshiraseTouchPart"] = Vector2.one;

            // the message box: the item selector as a list of message cells over the screen, which a touch reaches
            Placeholders.FieldTypes["MessageWindowSetComponent.Root"] = typeof(BuyItemsSelectorRootComponent);
            Placeholders.Values["MessageWindowSetComponent.Root.Direction"] = PrefabTableViewScrollDirection.Vertical;
            Placeholders.ObjectScripts["MessageWindowSetComponent.Root.Source"] = typeof(WindowMessageCellDisplayRootComponent);
            Placeholders.Colliders["MessageWindowSetComponent.Root"] = new Vector2(Screen.width, Screen.height);
        }
    }
}
