using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public static class DicionaryExt {
	/// <summary>
	/// Gets the value and create it if the value is not found.
	/// </summary>
	/// <returns>The <see cref="T"/>.</returns>
	/// <param name="src">Source.</param>
	/// <param name="key">Key.</param>
	/// <param name="construct">Construct.</param>
	/// <typeparam name="K">The 1st type parameter.</typeparam>
	/// <typeparam name="T">The 2nd type parameter.</typeparam>
	public static T GetOrCreate<K, T>( this Dictionary<K, T> src, K key, System.Func<K,T> construct) where T : new() {
		// The factory runs only on a miss, and its result is stored under the key, so later calls
		// for the same key return that same instance.
		T rc;
		if (!src.ContainsKey( key)) {
			rc = construct( key);
			src[key] = rc;
		} else {
			rc = src[ key];
		}
		return rc;		
	}

	/// <summary>
	/// Gets the value and create it if the value is not found.
	/// </summary>
	/// <returns>The <see cref="T"/>.</returns>
	/// <param name="src">Source.</param>
	/// <param name="key">Key.</param>
	/// <param name="onCreate">On create.</param>
	/// <typeparam name="K">The 1st type parameter.</typeparam>
	/// <typeparam name="T">The 2nd type parameter.</typeparam>
	public static T GetOrCreate<K, T>( this Dictionary<K, T> src, K key, System.Action<T> onCreate) where T : new() {
		T rc;
		if (!src.ContainsKey( key)) {
			rc = new T();
			// onCreate sees the new instance before it is stored; if it throws, nothing is added
			// to the dictionary.
			onCreate( rc);
			src[key] = rc;
		} else {
			rc = src[ key];
		}
		return rc;		
	}
}
