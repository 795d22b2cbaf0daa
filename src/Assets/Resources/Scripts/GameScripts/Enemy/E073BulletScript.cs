using UnityEngine;

/// <summary>
/// E073BulletScript class
/// </summary>
public class E073BulletScript : E070BulletScript
{
}
