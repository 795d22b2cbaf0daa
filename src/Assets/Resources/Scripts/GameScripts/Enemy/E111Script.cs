using UnityEngine;

/// <summary>
/// E111Script class
/// </summary>
public class E111Script : E110Script
{

}
