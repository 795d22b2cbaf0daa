using UnityEngine;

/// <summary>
/// E082Script class
/// </summary>
public class E082Script : E080Script
{

}
