/*
 * Creates a sprite object that drifts along a random direction each update and destroys itself
 * after 255 moves.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class TestSprite : LocalMono
{
    private SpriteRenderer re;
    private int ttl;

    private Vector3 an;

    protected override void OnAwake()
    {
        base.OnAwake();
        this.re = this.GetComponent<SpriteRenderer>();

        // Each component lies in [-0.5, 0.5). Normalize scales the vector to length 1, or sets it
        // to zero if its length is too small.
        this.an.Set(UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f);
        this.an.Normalize();

        this.ttl = 255;
    }

    public void SetSprite(Sprite s) {
        this.re.sprite = s;
    }

    public static TestSprite CreateThis()
    {
        // Because of RequireComponent, adding TestSprite also adds the SpriteRenderer that OnAwake
        // fetches.
        GameObject go = new GameObject("go", new Type[] { typeof(TestSprite) });
        return go.GetComponent<TestSprite>();
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        ttl--;

        if(ttl < 0)
        {
            DestroyOnLateUpdate();
            return;
        }

        this.transform.Translate(this.an);
    }
}
