using UnityEngine;

/// <summary>
/// Passes the inherited OnStart check because E126Script derives from E125Script.
/// </summary>
public class E126BulletScript : E125BulletScript
{
}
