/*
 * Reads the language stored under the PlayerPrefs key "lang", falling back to the device's system
 * language when that key is absent.
 */
using System;
using UnityEngine;

public class HSDPlayerPrefs {

	public static bool IsDefaultLanguageSetting {
		get {
			// True whenever a "lang" value has been stored.
			return PlayerPrefs.HasKey ("lang");
		}
	}
	public static SystemLanguage GetSystemLanguage(){
		if (!PlayerPrefs.HasKey ("lang")) {
			return UnityEngine.Application.systemLanguage;
		}
		else {
			// Parsing ignores case, and Enum.Parse throws if the stored string is not a
			// SystemLanguage name.
			return (SystemLanguage) Enum.Parse(typeof(SystemLanguage),
			                                   		PlayerPrefs.GetString ("lang"), true);
		}
	}
}
