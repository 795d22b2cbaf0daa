// What the equipment, synthesis, selling, possession and tactics screens hold beyond their root scripts' references,
// as far as the game's code needs it (the scenes and their art are not here; everything else is a blank placeholder).
// The town's own parts that these screens use too (the status's attribute cells, the login bonus, the skit, the touch
// guide) are in Town.cs.
using UnityEngine;

namespace PlayerContent
{
    public static class Equipment
    {
        public static void Register()
        {
            // the synthesis result: one success animation per success level the server can answer (0, 1, 2)
            Placeholders.ArraySizes["WindowCompoAfterComponent.SucccessAnimes"] = 3;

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
            // over the screen, its centre at the screen's (the lists tell their cells apart by the touch's height on
            // the screen), which a touch reaches
            Placeholders.Positions["CaravanScene.TacticsGroupSet"] = Vector3.zero;
            Placeholders.Positions["CaravanScene.TacticsSet"] = Vector3.zero;
            Placeholders.Positions["TacticsGroupListSetComponent.Root"] = Vector3.zero;
            Placeholders.Positions["TacticsListSetComponent.Root"] = Vector3.zero;
            Placeholders.Colliders["TacticsGroupListSetComponent.Root"] = new Vector2(Screen.width, Screen.height);
            Placeholders.Colliders["TacticsListSetComponent.Root"] = new Vector2(Screen.width, Screen.height);
        }
    }
}
