/*
 * Helpers that return early on a null ParticleSystem, whether null or destroyed under Unity's
 * equality. SetActive toggles its GameObject; SetPosition2D moves it in x and y while keeping z.
 */
using UnityEngine;

public static class ParticleExt {
    public static void SetActive(this ParticleSystem ps, bool isActive)
    {
        if (ps == null) return;
        ps.gameObject.SetActive(isActive);
    }

    public static void SetPosition2D(this ParticleSystem ps, Vector2 p2d)
    {
        if (ps == null) return;

        Vector3 pos3d = ps.transform.position;
        pos3d.x = p2d.x;
        pos3d.y = p2d.y;
        ps.transform.position = pos3d;
    }
}
