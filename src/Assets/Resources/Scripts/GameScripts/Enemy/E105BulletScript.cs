using UnityEngine;

/// <summary>
/// E105BulletScript class
/// </summary>
public class E105BulletScript : E100BulletScript
{
}
