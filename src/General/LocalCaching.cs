/*
 * Caches downloaded files under the persistent data path in a folder per Unity version, and
 * records each file's version in PlayerPrefs keyed by its URL with the base prefix removed. A
 * cached copy counts as usable only when the recorded version equals the requested one and the
 * file exists. Load requests either read the local file or go to the network with a random query
 * value so HTTP caches are bypassed. WriteAssetToCacheDir stores the bytes and the version after a
 * download, and the force-load helpers read only from disk, reporting through coroutine-driven
 * callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class LocalCaching {
	public static void ClearCacheVersion(string baseUrl, string url) {
		string appUrl = url.Substring(baseUrl.Length);
		PlayerPrefs.DeleteKey(appUrl);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Counts entries that need a download, either because the stored version differs (a missing
	/// key reads as -1) or because the file is gone, and flags them. Entries found usable are left
	/// as they were rather than reset to false.
	/// </summary>
	public static int CheckDownloadCount(List<ABLocalURL> list) {
		int cnt = 0;
		foreach(ABLocalURL nlu in list) {
			string baseUrl = nlu.BaseURL;
			string url = nlu.FullURL;
			int ver = nlu.Version;

			string appUrl = url.Substring(baseUrl.Length);

			var cur = PlayerPrefs.GetInt(appUrl, -1);

			if(cur != ver) {
				cnt ++;
				nlu.WillDownloadFromNetwork = true;
			}
			else {
				string localPath = GetLocalCachingPath(appUrl);

				if(!File.Exists(localPath)) {
					cnt ++;
					nlu.WillDownloadFromNetwork = true;
				}

			}
		}


		return cnt;
	}

	public static List<ABLocalURL> FilterAvairable(List<ABLocalURL> allChara) {
		var ret = new List<ABLocalURL>();
		foreach(ABLocalURL nlu in allChara) {
			if(CheckAvairable(nlu)) {
				ret.Add(nlu);
			}
		}

		return ret;
	}
	public static bool CheckAvairable(ABLocalURL a1) {
		string baseUrl = a1.BaseURL;
		string url = a1.FullURL;
		int ver = a1.Version;

		string appUrl = url.Substring(baseUrl.Length);

		var cur = PlayerPrefs.GetInt(appUrl, -1);

		if(cur != ver) {
			return false;
		}

		string localPath = GetLocalCachingPath(appUrl);

		/* Cache is available */
		return File.Exists(localPath);
	}

	public static bool CheckAvairableAll(List<ABLocalURL> a1) {
		foreach(var a in a1) {
			if(!CheckAvairable(a)) {
				return false;
			}
		}

		return true;
	}

	public static WWW LoadFromCacheOrDownload (string baseUrl, string url, int ver) {
		string appUrl = url.Substring(baseUrl.Length);

		var cur = PlayerPrefs.GetInt(appUrl, -1);

		if(cur != ver) {
			Debug.LogFormat("Download From: {0}", url);
			return new WWW(string.Format("{0}?nocache={1}", url, Random.value));
		}

		string localPath = GetLocalCachingPath(appUrl);

		/* Cache is available */
		if(File.Exists(localPath)) {
			Debug.LogFormat("Load From: file://{0}", System.Uri.EscapeUriString(localPath.Replace('\\', '/')));
			return new WWW("file://" + System.Uri.EscapeUriString(localPath.Replace('\\', '/')));
		}

		Debug.LogFormat("(No Cache)Download From: {0}", url);
		return new WWW(string.Format("{0}?nocache={1}", url, Random.value));
	}

	public static void StartForceLoadFromCache (MonoBehaviour forCoRoutine, ABLocalURL url, System.Action<WWW> ols) {
		forCoRoutine.StartCoroutine(forceLoadProc(ForceGetWWWFromCache(url), ols));
	}

	/// <summary>
	/// Starts one load per URL and calls ols once every load has reported, so the dictionary holds
	/// null for files that were missing or failed. An empty list never invokes ols.
	/// </summary>
	public static void StartForceLoadFilesFromCache (MonoBehaviour forCoRoutine, List<ABLocalURL> urls, System.Action<Dictionary<ABLocalURL, WWW>> ols) {
		int waitT = urls.Count;
		var ret = new Dictionary<ABLocalURL, WWW>();
		foreach(var a in urls) {
			var na = a;
			StartForceLoadFromCache(forCoRoutine, a, (WWW w) => {
				ret[na] = w;
				if (waitT <= ret.Count) ols.Invoke(ret);
			});
		}
	}

	/// <summary>
	/// Passes null to ols when there is no file or the request reports an error; otherwise it
	/// passes the finished request.
	/// </summary>
	static System.Collections.IEnumerator forceLoadProc(WWW www, System.Action<WWW> ols) {
		if (www == null) {
			ols.Invoke(null);
			yield break;
		}
		while (!www.isDone) yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			ols.Invoke(null);
			yield break;
		}

		ols.Invoke(www);
	}

	static WWW ForceGetWWWFromCache(ABLocalURL url) {
		string appUrl = url.FullURL.Substring(url.BaseURL.Length);
		string localPath = GetLocalCachingPath(appUrl);

		/* Cache is available */
		if(File.Exists(localPath)) {
			return new WWW("file://" + System.Uri.EscapeUriString(localPath.Replace('\\', '/')));
		}

		return null;
	}

	public static void WriteAssetToCacheDir (string baseUrl, string url, int ver, byte[] bytes) {
		string appUrl = url.Substring(baseUrl.Length);

		string localPath = GetLocalCachingPath(appUrl);
		/* Save to localcache */
		Debug.LogFormat("Asset Cache Saved at: {0}", localPath);
		System.IO.File.WriteAllBytes(localPath, bytes);

		// The version is recorded only after the bytes are written, so a write that throws leaves
		// the previous record in place.
		PlayerPrefs.SetInt(appUrl, ver);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Creates the parent directory of the returned path as a side effect, so callers can write to
	/// the path directly.
	/// </summary>
	static string GetLocalCachingPath (string url) {
		string tmp = null;
		tmp = Application.persistentDataPath;
		tmp = Path.Combine(tmp, "DLedAssets");
		tmp = Path.Combine(tmp, Application.unityVersion);

		string path = Path.Combine(tmp, url);
		var fi = new System.IO.FileInfo(path);
		System.IO.Directory.CreateDirectory(fi.Directory.FullName);
		return path;
	}

}
