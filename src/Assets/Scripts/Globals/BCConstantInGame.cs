/// <summary>
/// ゲーム内の定数
/// </summary>
public static class BCConstantInGame
{
    // グローバルメニューのボタン番号 (SsMainMenu.OnMenuClicked / SetPartsState)
    public const int GlobalMenuTown = 1;
    public const int GlobalMenuPrepare = 2;
    public const int GlobalMenuShop = 3;
    public const int GlobalMenuOthers = 4;
    public const int GlobalMenuDungeon = 5;
}
