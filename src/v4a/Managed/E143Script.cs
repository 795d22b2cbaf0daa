using UnityEngine;

/// <summary>
/// Same attack loop as E140Script.
/// </summary>
public class E143Script : E140Script
{
}
