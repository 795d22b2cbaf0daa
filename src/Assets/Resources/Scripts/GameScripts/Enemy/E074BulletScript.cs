using UnityEngine;

/// <summary>
/// E074BulletScript class
/// </summary>
public class E074BulletScript : E071BulletScript
{
}
