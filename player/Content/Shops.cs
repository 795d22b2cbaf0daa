// What the shop scenes (ShopMain, ShopChara, ShopItem, ShopMoney) hold beyond their root scripts' references, as far
// as the game's code needs it: the lists scroll vertically, show their cell prefab and take touches on their area;
// the item list is the item selector; the character detail talks to the list set above it.
using UnityEngine;

namespace PlayerContent
{
    public static class Shops
    {
        public static void Register()
        {
            // the character list: a vertical list of character cells over the screen
            Placeholders.Values["ShopCharListSetComponent.Root.Direction"] = PrefabTableViewScrollDirection.Vertical;
            Placeholders.ObjectScripts["BuyCharasSelectorRootComponent.Source"] = typeof(WindowCharDisplayRootComponent);
            Placeholders.Colliders["ShopCharListSetComponent.Root"] = new Vector2(Screen.width, Screen.height);
            // the list set's scene, the detail's list set and the passive skill window's scene are the ones above them
            Placeholders.UpLinks.Add("ShopCharListSetComponent.ParentScene");
            Placeholders.UpLinks.Add("BuyCharaDetailComponent.ParentObject");
            Placeholders.UpLinks.Add("PassiveSkillRootComponent.scene");
            // the animations the character detail waits for play once
            Placeholders.Values["BuyCharaDetailComponent.CharaMain._playCount"] = 1;
            Placeholders.Values["BuyCharaDetailComponent.CharaJoinEffect._playCount"] = 1;
            Placeholders.Values["BalloonWindowComponent.MainWindowSprite._playCount"] = 1;
            Placeholders.Values["WindowsCharaGetDialogComponent.MainWindow._playCount"] = 1;

            // the item and mana stone list: the item selector, a vertical list of item cells over the screen
            Placeholders.FieldTypes["ShopItemListSetComponent.Root"] = typeof(BuyItemsSelectorRootComponent);
            Placeholders.Values["ShopItemListSetComponent.Root.Direction"] = PrefabTableViewScrollDirection.Vertical;
            Placeholders.ObjectScripts["BuyItemsSelectorRootComponent.Source"] = typeof(WindowItemDisplayRootComponent);
            Placeholders.Colliders["ShopItemListSetComponent.Root"] = new Vector2(Screen.width, Screen.height);
        }
    }
}
