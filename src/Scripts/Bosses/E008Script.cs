/*
 * Reuses E003Script unchanged; it declares no members of its own.
 */
using UnityEngine;
public class E008Script : E003Script
{
	
}
