/*
 * Enemy E034, reusing all of E031Script's casting and firing behaviour.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E034Script : E031Script
{
}
