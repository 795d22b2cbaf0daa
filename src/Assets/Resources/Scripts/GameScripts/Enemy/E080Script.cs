using UnityEngine;

/// <summary>
/// E080Script class
/// </summary>
public class E080Script : EnemyScript
{
	/// <summary>
	/// This always reports guarding. E081, E082 and E083 inherit it.
	/// </summary>
	public override bool IsGuarding()
	{
		return true;
	}
}
