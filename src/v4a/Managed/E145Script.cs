using UnityEngine;

/// <summary>
/// Same attack loop as E140Script.
/// </summary>
public class E145Script : E140Script
{
}
