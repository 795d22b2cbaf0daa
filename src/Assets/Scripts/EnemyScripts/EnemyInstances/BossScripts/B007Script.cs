/// <summary>
/// An enemy that adds nothing to EnemyScript's behaviour.
/// </summary>
public class B007Script : EnemyScript
{
}
