// What the dungeon select scene (DungeonSelect) holds beyond its root script's references, as far as the game's code
// needs it: the sizes of the arrays it indexes, the prefabs it loads, the play counts its skit sprites and windows
// wait on, the departure window's parts, and the character list (a vertical scroll list of character cells, hidden
// until the game opens it, that a touch reaches).
using UnityEngine;

namespace PlayerContent
{
    public static class Select
    {
        public static void Register()
        {
            Placeholders.ArraySizes["DropItemsComponent.StrongerIcons"] = 6;     // one a drop cell (6)
            Placeholders.ArraySizes["SsItemStatsEffectLayer.Cells"] = 15;        // a status: 3 (weapon, shield, accessory); the equip window: a page (15)
            Resources.RegisterPrefab("Prefabs/Tutorial/TutorialTouchGuide", typeof(SsSprite));
            // the skit player's sprites play once and tell when they end
            Placeholders.Values["CharaAndBaloon.CineScreenEffect._playCount"] = 1;
            Placeholders.Values["CharaAndBaloon.MainChara._playCount"] = 1;
            Placeholders.Values["CharaAndBaloon.Baloon._playCount"] = 1;
            // the quest window plays once and tells when it has opened
            Placeholders.Values["WindowQuestInDungeonSelectComponent.MainWindow._playCount"] = 1;
            // the departure window's HP gauge is the select's (its recover button is the one the select checks), and
            // its empty boost slots take a tap (that opens the boost window)
            Placeholders.ScenePaths["SelectCharRootComponent.HPGauge"] = "HPGauge";
            Placeholders.Values["SelectCharRootComponent.SSWindowsChVerifyIn._tappedHidden"] = new[] { "icon_boost_xp", "icon_boost_coin", "icon_boost_crystal" };
            // the character list
            Placeholders.Inactive.Add("DungeonSelectScene.ScrollCharaSelect");
            Placeholders.Values["DungeonSelectScene.ScrollCharaSelect.Direction"] = PrefabTableViewScrollDirection.Vertical;
            Placeholders.ObjectScripts["CharaSelectorRoot.Source"] = typeof(CharaSelScrollCell);
            Placeholders.Colliders["DungeonSelectScene.ScrollCharaSelect"] = new Vector2(640, 960);
        }
    }
}
