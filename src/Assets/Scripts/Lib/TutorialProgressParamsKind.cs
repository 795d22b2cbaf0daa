/// <summary>
/// メダルのチュートリアルの進み具合 (TutorialSession.Set/CheckTutorialMedalProgress の段階)
/// 0: ダンジョン選択でメダルの案内が済んだ
/// 1: ショップでキャラのボタンを案内した
/// 2: キャラショップでメダルの説明が済んだ
/// </summary>
public static class TutorialProgressParamsKind
{
    public const int MedalStart = 1;
    public const int MedalShopCharaAnimationPlayed = 1;
}
