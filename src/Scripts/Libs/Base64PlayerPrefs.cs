/*
 * Saves and loads objects in PlayerPrefs as Base64 strings from Base64Serializer. Each string is
 * keyed by the type's related name, and the type's version is stored beside it under a separate
 * key. A type with no related name is never stored and loads as null.
 */
using System;
using UnityEngine;

public class Base64PlayerPrefs {
  public static string GetBase64Data(object src) {
    Base64Serializer ser = new Base64Serializer();
    string relName = ser.GetRelatedName(src.GetType());
    int srcVer = ser.GetVersion(src.GetType());
    if (String.IsNullOrEmpty(relName)) {
      return String.Empty;
    }
    string base64 = ser.ToBase64(src);
    return base64;
  }

  public static void SaveBase64Data(object src) {
    Base64Serializer ser = new Base64Serializer();
    string relName = ser.GetRelatedName(src.GetType());
    int srcVer = ser.GetVersion(src.GetType());
    if (String.IsNullOrEmpty(relName)) {
      return;
    }
    string base64 = ser.ToBase64(src);

    PlayerPrefs.SetInt(
        string.Format("Base64PlayerPrefs_{0}_ver", relName),
        srcVer);

    PlayerPrefs.SetString(
        relName,
        base64);

    PlayerPrefs.Save();
  }

  public static T LoadBase64Data<T>() where T:class, new() {
    Base64Serializer ser = new Base64Serializer();
    string relName = ser.GetRelatedName(typeof(T));
    int srcVer = ser.GetVersion(typeof(T));
    if (String.IsNullOrEmpty(relName)) {
      return null;
    }

    int ver = PlayerPrefs.GetInt(
        String.Format("Base64PlayerPrefs_{0}_ver", relName),
        -1);

    // Null is returned when nothing was saved (the -1 default), when the saved version differs
    // from the type's current one, when the string is empty, or when deserialization throws.
    if (ver < 0) {
      return null;
    }

    if (ver != srcVer) {
      return null;
    }

    string base64 = PlayerPrefs.GetString(
        relName,
        String.Empty);

    if (String.IsNullOrEmpty(base64)) {
      return null;
    }

    T ret;
    try {
      ret = ser.FromBase64<T>(base64);
    } catch {
      return null;
    }
    
    return ret;
  }
}
