/*
 * Thin wrappers over AndroidJavaClass that call static Java methods, plus helpers that all target
 * the one activity class named by actName to register a receiver, request and show an ad, and ask
 * whether it has loaded.
 */
using UnityEngine;

public class AdInterface {
  private const string actName = "jp.co.talroto.dashexplorer.UnityPlayerNativeActivity";

  public static void CallStatic(string fullClass, string name, params object[] ps) {
    var test = new AndroidJavaClass(fullClass);
    test.CallStatic(name, ps);
  }

  public static T CallStatic<T>(string fullClass, string name, params object[] ps) {
    var test = new AndroidJavaClass(fullClass);
    return test.CallStatic<T>(name, ps);
  }

  public static void SetIsReceiver(string obj, string met) {
    CallStatic(actName, "SetIsReceiver", new object[] { obj, met });
  }

  public static void ShowIsAd() {
    CallStatic(actName, "ShowIsAd");
  }
  
  public static void RequestIsAd() {
    CallStatic(actName, "RequestIsAd");
  }

  public static bool IsIsLoaded() {
    return CallStatic<bool>(actName, "IsIsLoaded");
  }
}
