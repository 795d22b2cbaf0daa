using UnityEngine;

/// <summary>
/// 独自 IAP のネイティブ側と Native<->Managed 橋渡し通路.
/// </summary>
public static class IAPBridge
{
	/// <summary>
	/// Only forwards native log lines to the Unity console.
	/// </summary>
	public static void WriteNativeLog(string log)
	{
		Debug.Log(log);
	}
}
