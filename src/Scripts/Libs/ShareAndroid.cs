using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class ShareAndroid {
  public static void ShareImage(MonoBehaviour forCR) {
    forCR.StartCoroutine(shareImageProc());
  }

  // 画像キャプチャる
  private static IEnumerator shareImageProc() {
    string fullPath = Path.Combine(Application.persistentDataPath, "ss.png");
    // The old file is deleted first so that the wait below sees only the new capture.
    File.Delete(fullPath);
    
    Application.CaptureScreenshot("ss.png");
    
    // The capture is written asynchronously, so this polls at each end of frame until the file
    // appears.
    while (!File.Exists(fullPath)) {
      yield return new WaitForEndOfFrame();
    }
    
    AndroidJavaClass envCls = new AndroidJavaClass("android.os.Environment");
    AndroidJavaObject fileDst = envCls.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", envCls.GetStatic<AndroidJavaObject>("DIRECTORY_PICTURES"));
    string dst = fileDst.Call<string>("getAbsolutePath");
    string dstDir = Path.Combine(dst, "SimpleGame");
    Directory.CreateDirectory(dstDir);
    string dstFullPath = Path.Combine(dstDir, "ss2.png");
    // Any earlier copy is deleted first because File.Move does not overwrite an existing file.
    File.Delete(dstFullPath);
    File.Move(fullPath, dstFullPath);

    AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
    AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
    AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
    AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
    AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");

    intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_SEND"));
    AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", string.Format("file://{0}", dstFullPath));
    intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<AndroidJavaObject> ("EXTRA_STREAM"), uriObject);
    intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<AndroidJavaObject> ("EXTRA_TEXT"), "text to share");
    intentObject.Call<AndroidJavaObject> ("setType", "image/png");    
    currentActivity.Call("startActivity", intentObject);
  }
}
