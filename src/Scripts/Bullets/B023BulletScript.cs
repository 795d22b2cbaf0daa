/*
 * Reuses B010BulletScript unchanged; it declares no members of its own.
 */
using UnityEngine;
public class B023BulletScript : B010BulletScript
{

}
