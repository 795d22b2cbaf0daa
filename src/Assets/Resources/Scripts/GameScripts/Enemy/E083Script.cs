using UnityEngine;

/// <summary>
/// E083Script class
/// </summary>
public class E083Script : E080Script
{

}
