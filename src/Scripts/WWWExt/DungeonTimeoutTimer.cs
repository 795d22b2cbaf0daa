/*
 * Wall-clock deadline 30 seconds after construction or the last Reset; IsTimeout turns true once
 * DateTime.Now passes it.
 */
using UnityEngine;
using System;

public class DungeonTimeoutTimer {
	
	private System.DateTime end;
	
	public DungeonTimeoutTimer()
	{
		Reset();
	}
	
	public bool IsTimeout{
		get
		{
			return System.DateTime.Now > end;
		}
	}
	
	public void Reset(){
		end = System.DateTime.Now.AddSeconds(30);
	}
}
