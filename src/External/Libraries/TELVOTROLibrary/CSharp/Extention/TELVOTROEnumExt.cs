/*
 * Maps a Unity SystemLanguage to a two-letter code: English gives en, Japanese gives ja, and every
 * other language falls back to en.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;

public static class UnitySystemLanguageExt
{
	public static string GetTwoLetterLanguageCode(this SystemLanguage sl)
	{
		switch (sl) {
		case SystemLanguage.English:
			return "en";
				
		case SystemLanguage.Japanese:
			return "ja";
		}

		return "en";
	}
}
