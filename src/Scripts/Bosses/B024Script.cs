/*
 * Reuses B005Script unchanged; it declares no members of its own.
 */
using UnityEngine;
public class B024Script : B005Script
{


}
