using UnityEngine;

/// <summary>
/// Always reports guarding.
/// </summary>
public class E141Script : EnemyScript
{
	protected override void OnStart ()
	{
		base.OnStart ();
	}
	
	public override bool IsGuarding ()
	{
		return true;
	}
}
