using UnityEngine;

/// <summary>
/// E110Script class
/// </summary>
public class E110Script : EnemyScript
{
	/// <summary>
	/// This always reports guarding, and E111 inherits it.
	/// </summary>
	public override bool IsGuarding()
	{
		return true;
	}
}
