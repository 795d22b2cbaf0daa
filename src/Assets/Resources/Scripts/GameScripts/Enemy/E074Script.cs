using UnityEngine;

/// <summary>
/// E074Script class
/// </summary>
public class E074Script : E071Script
{
}
