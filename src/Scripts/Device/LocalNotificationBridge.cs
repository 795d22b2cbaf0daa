using UnityEngine;

public class LocalNotificationBridge
{
	public const string LocalNotTitle = "キャラバン開発";
	public const string LocalNotMessage = "開発が完了しました！";

	public static void SetLocalNotification(int id, string title, string message, int sec)
	{
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		using (var notiObject = new AndroidJavaClass("jp.co.talroto.libmessaging.LocalNotificationEntry"))
		{
			notiObject.CallStatic("setLocalNotification", currentActivity, id, title, message, sec);
		}
	}

	public static void CancelNotification(int id)
	{
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		using (var notiObject = new AndroidJavaClass("jp.co.talroto.libmessaging.LocalNotificationEntry"))
		{
			notiObject.CallStatic("cancelLocalNotification", currentActivity, id);
		}
	}
}
