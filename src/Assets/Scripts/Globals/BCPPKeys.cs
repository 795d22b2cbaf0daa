using UnityEngine;

/// <summary>
/// 端末に保存する値(PlayerPrefs)のキー
/// </summary>
public static class BCPPKeys
{
	// ユーザー・認証
	public const string UUID = "UUID";
	public const string Secret = "Secret";
	public const string ContactId = "ContactId";
	public const string AccessToken = "AccessToken";
	public const string RefreshToken = "RefreshToken";
	public const string PushToken = "PushToken";
	public const string UserInputName = "UserInputName";
	public const string NickNameEntryFlow = "NickNameEntryFlow";
	public const string EULA = "EULA";

	// 引き継ぎ
	public const string MigrateCode = "MigrateCode";
	public const string MigratedFlag = "MigratedFlag";

	// 音量・通知の設定
	public const string BGMVolume = "BGMVolume";
	public const string BGMVolumeCursor = "BGMVolumeCursor";
	public const string SEVolume = "SEVolume";
	public const string SEVolumeCursor = "SEVolumeCursor";
	public const string JingleVolume = "JingleVolume";
	public const string JingleVolumeCursor = "JingleVolumeCursor";
	public const string PushCursor = "PushCursor";
	public const string LocalNotificationCursor = "LocalNotificationCursor";

	// チュートリアル・進行
	public const string OpeningProgress = "OpeningProgress";
	public const string BattleTutorial = "BattleTutorial";
	public const string TutorialFirstCaravan = "TutorialFirstCaravan";
	public const string GouseiTutorial = "GouseiTutorial";
	public const string CaravanDevelopPushTutorial = "CaravanDevelopPushTutorial";
	public const string LastScenarioEvent = "LastScenarioEvent";
	public const string LastScenarioDialog = "LastScenarioDialog";
	public const string LastScenarioStageId = "LastScenarioStageId";

	// その他
	public const string RestPointArrived = "RestPointArrived";
	public const string DailyOshiraseDisplay = "DailyOshiraseDisplay";

	/// <summary>
	/// 保存された整数が value か（保存されていなければ 0 とみなす）
	/// </summary>
	public static bool CheckInt(string key, int value)
	{
		return PlayerPrefs.GetInt(key, 0) == value;
	}

	/// <summary>
	/// 整数を保存してすぐ書き出す
	/// </summary>
	public static void SetAndSaveInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}
}
