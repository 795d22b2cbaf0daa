// What the dungeon result scene (DungeonResultScene) holds beyond its root script's references, as far as the game's
// code needs it (the scene and its art are not here; everything else is a blank placeholder).
using UnityEngine;

namespace PlayerContent
{
    public static class Result
    {
        public static void Register()
        {
            // the treasure window's cells: StageClearUI walks BoxesMax (10) of them
            Placeholders.ArraySizes["StageClearUI.TreasureCells"] = 10;
            // the treasure window lies in the lower part of the screen, away from the other buttons: a touch within
            // 48 pixels of a cell opens that cell's item (StageClearUI.CheckForItemCells)
            Placeholders.Positions["DungeonResultScene.UIForClearStage"] = new Vector3(0, -300, 0);
            // attribute layers: the status's weapon/shield/accessory (3) and the equipment window's page (15 cells)
            Placeholders.ArraySizes["SsItemStatsEffectLayer.Cells"] = 15;
            // the "next" button's sprite is on the button's object (the failed flow shows the button, the cleared one
            // the sprite, and both then touch the sprite's "text")
            Placeholders.SameObject["DungeonResultScene.TsugiheButtonSprite"] = "TsugiheButton";
            // the skit balloon's cine screen fades in once (FadeInCineScreen plays it and waits for its end)
            Placeholders.Values["CharaAndBaloon.CineScreenEffect._playCount"] = 1;
        }
    }
}
