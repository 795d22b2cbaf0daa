/*
 * Enemy E035, reusing E032Script's web-casting cycle without any changes.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E035Script : E032Script
{
}
