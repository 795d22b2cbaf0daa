/*
 * Non-generic loader state, so lists can poll IsDone and call UnLoadAsset whatever T is.
 */
using UnityEngine;

public abstract class ResourceLoaderBase {

	public bool IsDone;
	public bool IsLoading;
	public bool HasError;

	public abstract void UnLoadAsset();
}
