/*
 * Compares the x-y distance between two GameObjects against a radius using squared lengths,
 * avoiding a square root. The Vector2 conversion drops z, and an exactly equal distance counts as
 * neither in nor out.
 */
using UnityEngine;

public class Vectors {
	public static bool Distance2DIn(GameObject g1,GameObject g2, float rad)
	{
		Vector2 p1 = g1.transform.position;
		Vector2 p2 = g2.transform.position;

		float l = (p1 - p2).sqrMagnitude;

		return l < rad * rad;
	}

	public static bool Distance2DOut(GameObject g1, GameObject g2, float rad)
	{
		Vector2 p1 = g1.transform.position;
		Vector2 p2 = g2.transform.position;

		float l = (p1 - p2).sqrMagnitude;

		return l > rad * rad;
	}
}
