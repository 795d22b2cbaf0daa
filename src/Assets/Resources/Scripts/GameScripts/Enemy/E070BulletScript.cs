using UnityEngine;

/// <summary>
/// E070BulletScript class
/// </summary>
public class E070BulletScript : WoodArrowScript
{
}
