using UnityEngine;

/// <summary>
/// Adds nothing. The inherited OnStart check accepts E121Script parents because E121Script derives
/// from E120Script.
/// </summary>
public class E121BulletScript : E120BulletScript
{
}
