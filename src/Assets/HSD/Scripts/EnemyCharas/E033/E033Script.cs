/*
 * Enemy E033, reusing all of E030Script's casting and firing behaviour.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E033Script : E030Script
{
}
