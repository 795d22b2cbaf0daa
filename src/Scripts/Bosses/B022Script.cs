/*
 * Reuses B010Script unchanged; it declares no members of its own.
 */
using UnityEngine;
public class B022Script : B010Script
{
}
