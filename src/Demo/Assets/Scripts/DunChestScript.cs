/*
 * Pooled chest object with frame priority 5 whose per-frame hook does nothing.
 */
using UnityEngine;

public class DunChestScript : LocalMonoPooled , FrameAction
{
	

	
	public void OnFrame ()
	{

	}
	
	public int Priority {
		get { return 5; }
	}
}
