using UnityEngine;
using System;

/// <summary>
/// AddLoader implement for common resources
/// </summary>
public class BasicResourcesLoaders :
	ResourceLoadersInterface
{


	public BasicResourcesLoaders():base()
	{}

	public override ResourceLoader<U> AddLoader<U>(
		MonoBehaviour forCoroutine,
		string pathStr,
		bool isInner,
		Action<U> onFinish,
		Action onError)
	{
		var loader = new ResourceLoader<U>();
		if(isInner)
		{
			loader.StartLoadingForInnerResources(
				pathStr,
				(arg) => {
					onFinish(loader.Resource);
				},
				onError);
		}
		else 
		{
			loader.StartLoadingFromOuter(
				forCoroutine,
				pathStr,
				(arg)=>{
					onFinish(loader.Resource);
				},
				onError);
		}
		this.Add(loader);

		return loader;
	}
	public override ResourceLoader<U> AddLoaderForWeb<U>(
		string url)
	{
		// Web loads are never started here; callers get null back.
		return null;		
	}
}
