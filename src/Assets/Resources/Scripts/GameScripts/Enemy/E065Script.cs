using UnityEngine;

/// <summary>
/// E065Script class
/// </summary>
public class E065Script : E062Script
{

}
