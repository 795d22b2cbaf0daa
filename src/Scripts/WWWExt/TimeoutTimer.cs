/*
 * Detects a stalled WWW request: any change in progress pushes the 30-second deadline back.
 * IsTimeout turns true only after 30 seconds with no progress, and is false for a null request or
 * when reading progress throws.
 */
using UnityEngine;
using System;

public class TimeoutTimer {

	private System.DateTime end;
	private WWW www;
	private float totalDownloaded;
	
	public TimeoutTimer(WWW w)
	{
		www = w;
		totalDownloaded = 0;
		Reset();

	}
	
	public bool IsTimeout{
		get
		{
			if(www == null){
				return false;
			}

			try{

				if(totalDownloaded != www.progress)
				{
					totalDownloaded = www.progress;
					Reset();
					return false;
				}
				return System.DateTime.Now > end;
			}
			catch
			{
				return false;
			}
		}
	}

	public void Reset(){
		end = System.DateTime.Now.AddSeconds(30);
	}
}
