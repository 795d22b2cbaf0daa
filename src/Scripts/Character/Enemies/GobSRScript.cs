/// <summary>
/// Adds nothing to EnemyScript, so it behaves exactly as its base.
/// </summary>
public class GobSRScript : EnemyScript
{
}
