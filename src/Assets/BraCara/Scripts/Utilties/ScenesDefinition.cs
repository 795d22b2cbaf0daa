/// <summary>
/// Turns scene asset paths into the names used for loading. Each public property passes its path
/// through getNameForLoad, which keeps the text between the last '/' and the last '.'. IsDebugScene
/// reports whether a path contains either of the two debug scene paths. The private paths are used
/// only through these two routes.
/// </summary>
public static class ScenesDefinition {
    //---- master
    private static string SceneInitialScene     = "DE/Beta/InitialScene/InitialScene.unity";
    private static string SceneInitialFlow      = "BraCara/Scenes/InitialFlow.unity";
    private static string SceneOp               = "BraCara/Scenes/Op.unity";
    private static string SceneLoading          = "BraCara/Scenes/Loading.unity";
    private static string SceneTitle            = "BraCara/Scenes/Title.unity";
    private static string SceneGlobalError      = "BraCara/Scenes/GlobalError.unity";

    private static string SceneCaravan          = "BraCara/Scenes/Caravan.unity";

    private static string SceneDungeon          = "DEBraCara/Scenes/DungeonMain.unity";
    private static string SceneCharaSentaku     = "DEBraCara/Scenes/CharaSentaku.unity";
    private static string SceneShopMain         = "BraCara/Scenes/Shops/ShopMain.unity";
    private static string SceneShopChara        = "BraCara/Scenes/Shops/ShopChara.unity";
    private static string SceneShopItem         = "BraCara/Scenes/Shops/ShopItem.unity";
    private static string SceneShopMoney        = "BraCara/Scenes/Shops/ShopMoney.unity";
    private static string SceneOthers           = "BraCara/Scenes/Others.unity";
    private static string SceneOption           = "DE/Beta/OptionScene/Option.unity";
    private static string SceneSelectDungeon    = "DE/Beta/DungeonSelectScene/DungeonSelect.unity";
    private static string SceneEquipMenu        = "DE/Beta/EquipMenu/EquipMenu.unity";
    private static string SceneChangeEquipMenu  = "DE/Beta/ChangeEquip/ChangeEquipScene.unity";
    private static string SceneItemGousei       = "DE/Beta/ItemGousei/NewItemGousei.unity";
    private static string SceneItemBaikyaku     = "DE/Beta/ItemBaikyaku/ItemBaikyaku.unity";
    private static string SceneItemShoji        = "DE/Beta/ItemShoji/ItemShoji.unity";
    private static string SceneDungeonResult    = "DE/Beta/DungeonResultScene/DungeonResultScene.unity";
    private static string SceneUserNameEntry    = "BraCara/Scenes/UserNameEntryScene.unity";

    private static string SceneMonsterTest      = "Test/MonsterTestScene.unity";

    private static string SceneDebug = "BraCara/DebugAllAssets/DebugRoot.unity";

    /// <summary>
    /// Each getter recomputes the name on every access. For example, SceneTitle yields "Title" and
    /// SceneInitialScene yields "InitialScene".
    /// </summary>
    public static string SceneInitialSceneName { get { return getNameForLoad(SceneInitialScene); } }
    public static string SceneInitialFlowName { get { return getNameForLoad(SceneInitialFlow); } }
    public static string SceneOpName { get { return getNameForLoad(SceneOp); } }
    public static string SceneLoadingName { get { return getNameForLoad(SceneLoading); } }
    public static string SceneTitleName { get { return getNameForLoad(SceneTitle); } }
    public static string SceneGlobalErrorName { get { return getNameForLoad(SceneGlobalError); } }

    public static string SceneCaravanName { get { return getNameForLoad(SceneCaravan); } }

    public static string SceneDungeonName { get { return getNameForLoad(SceneDungeon); } }
    public static string SceneCharaSentakuName { get { return getNameForLoad(SceneCharaSentaku); } }
    public static string SceneShopMainName { get { return getNameForLoad(SceneShopMain); } }
    public static string SceneShopCharaName { get { return getNameForLoad(SceneShopChara); } }
    public static string SceneShopItemName { get { return getNameForLoad(SceneShopItem); } }
    public static string SceneShopMoneyName { get { return getNameForLoad(SceneShopMoney); } }
    public static string SceneOthersName { get { return getNameForLoad(SceneOthers); } }
    public static string SceneOptionName { get { return getNameForLoad(SceneOption); } }
    public static string SceneSelectDungeonName { get { return getNameForLoad(SceneSelectDungeon); } }
    public static string SceneEquipMenuName { get { return getNameForLoad(SceneEquipMenu); } }
    public static string SceneChangeEquipMenuName { get { return getNameForLoad(SceneChangeEquipMenu); } }
    public static string SceneItemGouseiName { get { return getNameForLoad(SceneItemGousei); } }
    public static string SceneItemBaikyakuName { get { return getNameForLoad(SceneItemBaikyaku); } }
    public static string SceneItemShojiName { get { return getNameForLoad(SceneItemShoji); } }
    public static string SceneDungeonResultName { get { return getNameForLoad(SceneDungeonResult); } }
    public static string SceneUserNameEntryName { get { return getNameForLoad(SceneUserNameEntry); } }

    public static string SceneMonsterTestName { get { return getNameForLoad(SceneMonsterTest); } }

    public static string SceneDebugName { get { return getNameForLoad(SceneDebug); } }

    /// <summary>
    /// Static initializers run in textual order, so this array must stay below the two fields it
    /// copies; placed above them, it would hold nulls.
    /// </summary>
    private static string[] ScenesInDebug = new string[] { SceneMonsterTest, SceneDebug };

    /// <summary>
    /// Matching is by substring, not equality, so "Assets/Test/MonsterTestScene.unity" also counts
    /// as a debug scene. A null scenePath throws NullReferenceException on Contains.
    /// </summary>
    public static bool IsDebugScene(string scenePath) {
        foreach (var item in ScenesInDebug) {
            if (scenePath.Contains(item)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Worked case: for "BraCara/Scenes/Shops/ShopMain.unity", starti is 20 and endi is 29.
    /// Substring(21, 8) then yields "ShopMain".
    /// </summary>
    private static string getNameForLoad(string path) {

        var starti = path.LastIndexOf('/');
        var endi = path.LastIndexOf('.');

        // A bare name such as "Title" has neither separator and is returned unchanged.
        if (starti < 0 && endi < 0) {
            return path;

        } else if(starti < 0) {
            // With no slash only the extension is dropped, so "Op.unity" becomes "Op".
            return path.Substring(0, endi);

        } else if (endi < 0) {
            // With no dot everything after the last slash is kept; a path ending in '/' gives an
            // empty string.
            return path.Substring(starti + 1);

        } else {
            // This branch requires the last dot to come after the last slash. For "a.b/c", starti
            // is 3 and endi is 1, which gives a negative length, and Substring throws
            // ArgumentOutOfRangeException.
            return path.Substring(starti + 1, endi - starti - 1);
        }
    }
}
