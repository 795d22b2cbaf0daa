// What the debug menu (DebugRoot, DebugScene) and the stored-log samples hold beyond their root scripts' references,
// as far as the game's code needs it: the menu's four pages (the first is the menu's own, the others carry the
// page scripts DebugPage02..04), the buttons wired to the handlers the scripts name, and the samples' log manager.
using UnityEngine;

namespace PlayerContent
{
    public static class DebugMenu
    {
        public static void Register()
        {
            Placeholders.ArraySizes["DebugScene.Pages"] = 4;
            Placeholders.SceneObjectScripts["DebugScene.Pages[1]"] = typeof(DebugPage02);
            Placeholders.SceneObjectScripts["DebugScene.Pages[2]"] = typeof(DebugPage03);
            Placeholders.SceneObjectScripts["DebugScene.Pages[3]"] = typeof(DebugPage04);
            Placeholders.Clicks["DebugScene.BPaging"] = "OnPagingButtonPushed";
            Placeholders.Clicks["DebugScene.BFloorGo"] = "OnBFloorGO";
            Placeholders.Clicks["DebugScene.BTitle"] = "OnBTitle";
            Placeholders.Clicks["DebugScene.BSandbox"] = "GoSandbox";
            Placeholders.Clicks["DebugScene.BDebugMaxStone"] = "OnDebugMaxStone";
            Placeholders.Clicks["DebugScene.BDebugMaxKey"] = "OnDebugMaxKey";
            Placeholders.Clicks["DebugScene.BDebugMaxTicket"] = "OnDebugMaxTicket";
            Placeholders.Clicks["DebugScene.BDebugMaxGold"] = "OnDebugMaxGold";
            Placeholders.Clicks["DebugPage02.ButtonExecute"] = "OnExecuteCreateItem";
            // page 3's buttons, which it makes uninteractive while a call is out
            Placeholders.ArraySizes["DebugPage03.AllButtons"] = 4;
            Placeholders.Clicks["DebugPage03.AllButtons[0]"] = "OnStageClearButton";
            Placeholders.Clicks["DebugPage03.AllButtons[1]"] = "OnChangeCItemButton";
            Placeholders.Clicks["DebugPage03.AllButtons[2]"] = "OnLoginBonusTimeResetButton";
            Placeholders.Clicks["DebugPage03.AllButtons[3]"] = "OnShurenResetButton";

            // the stored-log samples: the scene's log manager beside the sample that writes to it
            Placeholders.SceneObjects["StoredLogTest"] = new[] { typeof(LocalStoredLogManager) };
            Placeholders.SceneObjects["LocalLogTest"] = new[] { typeof(LocalStoredLogManager) };
        }
    }
}
