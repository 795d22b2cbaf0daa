using UnityEngine;

/// <summary>
/// E075BulletScript class
/// </summary>
public class E075BulletScript : E072BulletScript
{
}
