using UnityEngine;

/// <summary>
/// E081Script class
/// </summary>
public class E081Script : E080Script
{

}
