using System.IO;
using UnityEngine;

/// <summary>
/// ダンジョンの中断データ（SessionState）を端末に残す。アプリを落としても続きから再開できるように
/// </summary>
public static class PauseData
{
	const string FileName = "paused_session.dat";
	const int CurrentVersion = 1;

	static string path {
		get { return Path.Combine(Application.persistentDataPath, FileName); }
	}

	public static void SaveSessionData(SessionState state)
	{
		if (state == null) {
			return;
		}
		DeletePausedData();
		MetaBinary.WriteOnce(path, CurrentVersion, state);
	}

	/// <summary>
	/// 体力を全快にして保存しなおす（中継地点で回復したとき）
	/// </summary>
	public static void SaveSessionDataForFullLife(MainGameData mgd, HSDLocalDocuments doc)
	{
		var status = CharactorMaster.GetActiveStatus(doc, doc.CurrentCharId, doc.CurrentLevel);
		var now = UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - mgd.CorrectionSec;
		SaveSessionData(mgd.CreateCurrentSessionData(doc, status.TotalMaxHP, now));
	}

	public static bool CheckPausedData()
	{
		return File.Exists(path);
	}

	/// <summary>
	/// 中断データ。無ければ null
	/// </summary>
	public static SessionState LoadSessionData()
	{
		if (!CheckPausedData()) {
			return null;
		}
		return MetaBinary.ReadOnce<SessionState>(path, CurrentVersion);
	}

	public static void DeletePausedData()
	{
		if (File.Exists(path)) {
			File.Delete(path);
		}
	}
}
