// What the debug menu (DebugRoot, DebugScene) and the stored-log samples hold beyond their root scripts' references,
// as far as the game's code needs it: the menu's four pages (the first is the menu's own, the others carry the
// page scripts DebugPage02..04), the buttons wired to the handlers the scripts name, the buttons and fields that no
// field of the scripts names (objects of the scene wired to a handler), and the samples' log manager.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
            // page 2's fields: three attributes (id, experience), five passive skills (id, two values), their names
            Placeholders.ArraySizes["DebugPage02.IFActiveIds"] = 3;
            Placeholders.ArraySizes["DebugPage02.IFActiveValues"] = 3;
            Placeholders.ArraySizes["DebugPage02.ActiveNames"] = 3;
            Placeholders.ArraySizes["DebugPage02.IFAbiIds"] = 5;
            Placeholders.ArraySizes["DebugPage02.IFAbiValue01s"] = 5;
            Placeholders.ArraySizes["DebugPage02.IFAbiValue02s"] = 5;
            Placeholders.ArraySizes["DebugPage02.AbiNames"] = 5;
            // page 3's buttons, which it makes uninteractive while a call is out
            Placeholders.ArraySizes["DebugPage03.AllButtons"] = 4;
            Placeholders.Clicks["DebugPage03.AllButtons[0]"] = "OnStageClearButton";
            Placeholders.Clicks["DebugPage03.AllButtons[1]"] = "OnChangeCItemButton";
            Placeholders.Clicks["DebugPage03.AllButtons[2]"] = "OnLoginBonusTimeResetButton";
            Placeholders.Clicks["DebugPage03.AllButtons[3]"] = "OnShurenResetButton";
            // what no field names, and the end of edit of page 2's fields: wired once the menu is loaded
            SceneManager.sceneLoaded -= WireMenu;
            SceneManager.sceneLoaded += WireMenu;

            // the stored-log samples: the scene's log manager beside the sample that writes to it
            Placeholders.SceneObjects["StoredLogTest"] = new[] { typeof(LocalStoredLogManager) };
            Placeholders.SceneObjects["LocalLogTest"] = new[] { typeof(LocalStoredLogManager) };
        }

        // The menu's buttons that no field names (the tutorial, the shortest stage, the dungeon's restore, the store's
        // five test purchases; page 3's opening, page 4's review and notification) and page 2's fields: the item's id,
        // which no field names, and the attributes' and passive skills' fields, each edit's end wired to its handler.
        static void WireMenu(Scene scene, LoadSceneMode mode)
        {
            var root = scene.name == "DebugRoot" ? GameObject.Find(scene.name) : null;
            var menu = root != null ? root.GetComponent<DebugScene>() : null;
            if (menu == null) return;
            next = 0;
            AddButton(menu.transform, "BTutorial", menu.GoTutorial);
            AddButton(menu.transform, "BShortestStage", menu.GoShortestStage);
            AddButton(menu.transform, "BRestoreDungeon", menu.RestoreDungeon);
            for (int n = 1; n <= 5; n++) { int no = n; AddButton(menu.transform, "BIAPTest" + no, () => menu.OnIAPTest(no)); }
            var page2 = menu.Pages[1].GetComponent<DebugPage02>();
            var eid = new GameObject("IFEID").AddComponent<InputField>();
            eid.transform.SetParent(page2.transform, false);
            eid.onEndEdit.AddListener(page2.OnEIDSubmitted);
            UnityAction<string>[] ids = { page2.OnAID01Submitted, page2.OnAID02Submitted, page2.OnAID03Submitted };
            UnityAction<string>[] exps = { page2.OnAID01ExpSubmitted, page2.OnAID02ExpSubmitted, page2.OnAID03ExpSubmitted };
            for (int i = 0; i < 3; i++) { page2.IFActiveIds[i].onEndEdit.AddListener(ids[i]); page2.IFActiveValues[i].onEndEdit.AddListener(exps[i]); }
            UnityAction<string>[] abis = { page2.OnAbiID01Submitted, page2.OnAbiID02Submitted, page2.OnAbiID03Submitted, page2.OnAbiID04Submitted, page2.OnAbiID05Submitted };
            for (int i = 0; i < 5; i++) page2.IFAbiIds[i].onEndEdit.AddListener(abis[i]);
            AddButton(menu.Pages[2].transform, "BEnterOP", menu.Pages[2].GetComponent<DebugPage03>().OnEnterOPButton);
            var page4 = menu.Pages[3].GetComponent<DebugPage04>();
            AddButton(menu.Pages[3].transform, "BReview", page4.CallReviewAPI);
            AddButton(menu.Pages[3].transform, "BLocalNotification", page4.CallLocalNotification);
        }

        // a button drawn by an image of one pixel, in a column of its own beside the placeholders' grid
        static int next;
        static void AddButton(Transform parent, string name, UnityAction click)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>();
            go.AddComponent<Button>().onClick.AddListener(click);
            ((RectTransform)go.transform).sizeDelta = Vector2.one;
            go.transform.position = new Vector3(7.5f, 7f - 1.5f * next++, parent.position.z);
        }
    }
}
