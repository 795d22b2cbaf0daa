/*
 * Asks the current Android activity, through JNI, for its internal and external files and cache
 * directories, and keeps their canonical paths in static fields for DebugString. GetPathData must
 * run before DebugString shows any paths. It works only where AndroidJavaClass can reach the Unity
 * player.
 */
using UnityEngine;

public static class SpecialPath
{
	private static string _FilesDir;
	private static string _CacheDir;
	private static string _ExternalFilesDir;
	private static string _ExternalCacheDir;

	public static string DebugString
	{
		get
		{
			// Fields that GetPathData has not filled yet appear as empty lines.
			return string.Format("{0}\n{1}\n{2}\n{3}", _FilesDir, _CacheDir, _ExternalFilesDir, _ExternalCacheDir);
		}
	}
	
	public static void GetPathData()
	{
		using(var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
		{
			using(var currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) 
			{
				using(var filesDir = currentActivity.Call<AndroidJavaObject>("getFilesDir")) 
				{
					_FilesDir = filesDir.Call<string>("getCanonicalPath");
				}
				
				using(var cacheDir = currentActivity.Call<AndroidJavaObject>("getCacheDir")) 
				{
					_CacheDir = cacheDir.Call<string>("getCanonicalPath");
				}

				// Any exception while reading the external directory, such as a null directory
				// object, stores placeholder text instead of a path.
				try
				{
					using(var externalFilesDir = currentActivity.Call<AndroidJavaObject>("getExternalFilesDir", null)) 
					{
						_ExternalFilesDir = externalFilesDir.Call<string>("getCanonicalPath");
					}
				}
				catch
				{
					_ExternalFilesDir = "permission not allowed";
				}

				try
				{

					using(var externalCacheDir = currentActivity.Call<AndroidJavaObject>("getExternalCacheDir")) 
					{
						_ExternalCacheDir = externalCacheDir.Call<string>("getCanonicalPath");
					}
				}
				catch
				{
					_ExternalCacheDir = "permission not allowed";
				}
			}
		}
	}
}
