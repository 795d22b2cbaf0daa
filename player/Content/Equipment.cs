// What the equipment, synthesis, selling, possession and tactics screens hold beyond their root scripts' references,
// as far as the game's code needs it (the scenes and their art are not here; everything else is a blank placeholder).
using UnityEngine;

namespace PlayerContent
{
    public static class Equipment
    {
        public static void Register()
        {
            // an item's attribute marks: one cell a slot of the equip window (3 x 5), the status field uses the first 3
            Placeholders.ArraySizes["SsItemStatsEffectLayer.Cells"] = 15;

            // the synthesis result: one success animation per success level the server can answer (0, 1, 2)
            Placeholders.ArraySizes["WindowCompoAfterComponent.SucccessAnimes"] = 3;

            // the town's windows that open before the town takes taps (login bonus) or before tactics (a skit) play once
            Placeholders.Values["LoginBonusComponent.MainSprite._playCount"] = 1;
            Placeholders.Values["LoginBonusComponent.StampEffect._playCount"] = 1;
            Placeholders.Values["CharaAndBaloon.CineScreenEffect._playCount"] = 1;

            // the touch guide over a finished development's button
            Resources.RegisterPrefab("Prefabs/Tutorial/TutorialTouchGuide", typeof(SsSprite));

            // the town's tactics windows refer to each other and to the town's own parts
            Placeholders.ScenePaths["TacticsGroupListSetComponent.TacticsSet"] = "TacticsSet";
            Placeholders.ScenePaths["TacticsListSetComponent.TacticsGroupSet"] = "TacticsGroupSet";
            Placeholders.ScenePaths["TacticsListSetComponent.CellInDevelop"] = "TacticeCellInDevelop";
            Placeholders.ScenePaths["TacticsListSetComponent.StatusParameters"] = "StatusParameters";
            Placeholders.ScenePaths["TacticsListSetComponent.CoinStatus"] = "TacticsCoinStatus";
            Placeholders.ScenePaths["TacticsListSetComponent.BalloonWaitingDev"] = "BalloonWaitingDev";
            Placeholders.ScenePaths["TacticsListSetComponent.BalloonInDev"] = "BalloonInDev";
            Placeholders.ScenePaths["TacticsListSetComponent.BalloonCompDev"] = "BalloonCompDev";
            Placeholders.ScenePaths["TacticsCellInDevelopComponent.TacticsSet"] = "TacticsSet";
            Placeholders.ScenePaths["TacticsCellInDevelopComponent.StatusParameters"] = "StatusParameters";
            Placeholders.ScenePaths["TacticsCellInDevelopComponent.BalloonWaitingDevInCaravan"] = "BalloonWaitingDev";
            Placeholders.ScenePaths["TacticsCellInDevelopComponent.BalloonInDevInCaravan"] = "BalloonInDev";
            Placeholders.ScenePaths["TacticsCellInDevelopComponent.BalloonCompDevInCaravan"] = "BalloonCompDev";
            // their lists scroll up and down, a cell of the group's or the tactics' own kind a line
            Placeholders.FieldTypes["TacticsGroupListSetComponent.Root"] = typeof(TacticsSelectorRootComponent);
            Placeholders.FieldTypes["TacticsListSetComponent.Root"] = typeof(TacticsSelectorRootComponent);
            Placeholders.Values["TacticsSelectorRootComponent.Direction"] = PrefabTableViewScrollDirection.Vertical;
            Placeholders.ObjectScripts["TacticsGroupListSetComponent.Root.Source"] = typeof(TacticsGroupCellDisplayRootComponent);
            Placeholders.ObjectScripts["TacticsListSetComponent.Root.Source"] = typeof(TacticsCellDisplayRootComponent);
            Placeholders.Colliders["TacticsGroupListSetComponent.Root"] = new Vector2(640, 960);
            Placeholders.Colliders["TacticsListSetComponent.Root"] = new Vector2(640, 960);
        }
    }
}
