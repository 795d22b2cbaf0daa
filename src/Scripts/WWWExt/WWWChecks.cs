using UnityEngine;
using System.Collections.Generic;

// Honeycomb の応答ステータス判定
// The status is read from responseHeaders: "STATUS" (the status line; with X-Honeycomb-Alt-Response-Mode the
// server may add a "Status" header, which then follows it, and the last code counts) or "Status".
//   401 : auth error, left to CheckIsAccessTokenInvalidFor* (token refresh)
//   403 : restricted user (EC003 / EC04031), or client update required when the body names "invalid_version" (EC002 / EC04032)
//   503 : in maintenance (EC001 / EC05001)
// Any other error (no network, time-out, other status) is a "not auth" error.
public static class WWWChecks
{
	const int StatusUnauthorized = 401;
	const int StatusRestricted = 403;
	const int StatusInMaintenance = 503;
	const string InvalidVersionError = "invalid_version";

	public static bool IsNotAuthError(this WWW www)
	{
		if (string.IsNullOrEmpty(www.error))
			return false;
		int status = GetStatusCode(www);
		return status != StatusUnauthorized && status != StatusRestricted && status != StatusInMaintenance;
	}

	public static bool IsInvalidVersion(this WWW www)
	{
		return GetStatusCode(www) == StatusRestricted && www.text.Contains(InvalidVersionError);
	}

	public static bool IsInMaintenance(this WWW www)
	{
		return GetStatusCode(www) == StatusInMaintenance;
	}

	public static bool IsBanned(this WWW www)
	{
		return GetStatusCode(www) == StatusRestricted && !www.text.Contains(InvalidVersionError);
	}

	static int GetStatusCode(WWW www)
	{
		Dictionary<string, string> header = www.responseHeaders;
		string line;
		if (!header.TryGetValue("STATUS", out line) && !header.TryGetValue("Status", out line))
			return 0;
		int status = 0;
		foreach (string part in line.Split(','))
		{
			foreach (string word in part.Trim().Split(' '))
			{
				int code;
				if (word.Length == 3 && int.TryParse(word, out code))
				{
					status = code;
					break;
				}
			}
		}
		return status;
	}
}
