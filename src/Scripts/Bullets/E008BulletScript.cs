/*
 * Reuses E003BulletScript unchanged; it declares no members of its own.
 */
using UnityEngine;
public class E008BulletScript:E003BulletScript
{

}
