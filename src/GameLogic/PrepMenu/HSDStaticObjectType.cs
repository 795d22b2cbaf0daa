/// <summary>
/// ダンジョンに置かれる静的オブジェクト（樽など）の種類です。
/// StaticObjectManager.Prefabs の並びと同じ順です。
/// </summary>
public enum HSDStaticObjectType
{
	None,
	TaruS,
	TaruL,
	TaruP,
	TaruF,
	ObjSword,
	ObjShield,
}
