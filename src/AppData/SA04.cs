/*
 * Special attack with order -1 that keeps every empty base hook.
 */
using UnityEngine;

public class SA04 : SAProcessBase
{
	public SA04()
	{
	}

	public override int GetSAOrder {
		get {
			return -1;
		}
	}
}
