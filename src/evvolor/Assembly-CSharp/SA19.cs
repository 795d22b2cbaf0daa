/*
 * Overrides only GetSAOrder, returning -1, and takes all other behaviour from SAProcessBase.
 */
using UnityEngine;

public class SA19 : SAProcessBase 
{
	public SA19()
	{
	}
	
	public override int GetSAOrder
	{
		get { return -1; }
	}
}
