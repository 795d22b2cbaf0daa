using System;
using System.Collections.Generic;

/// <summary>
/// counts the users of a resource by its key: the first IncrRef runs the load, the last DecrRef runs the release.
/// </summary>
public class ReferenceCounter
{
	private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

	public void IncrRef(string key, Action onFirstReference)
	{
		key = key ?? string.Empty;
		int n;
		counts.TryGetValue(key, out n);
		counts[key] = n + 1;
		if (n == 0) {
			onFirstReference();
		}
	}

	public void DecrRef(string key, Action onNoReference)
	{
		key = key ?? string.Empty;
		int n;
		if (!counts.TryGetValue(key, out n)) {
			return;
		}
		if (n <= 1) {
			counts.Remove(key);
			onNoReference();
		} else {
			counts[key] = n - 1;
		}
	}
}
