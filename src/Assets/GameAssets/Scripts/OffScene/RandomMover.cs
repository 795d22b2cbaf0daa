/*
 * Moves its object by a fixed random 2D step each update and destroys it once Ttl runs out.
 */
using UnityEngine;

public class RandomMover : LocalMono
{
    public int Ttl;
    private Vector2 speed;

    protected override void OnAwake()
    {
        base.OnAwake();
        speed = Ext.CreateRandomOne();
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        // The decrement comes before the check. Ttl 3 moves three times and is destroyed on the
        // fourth update; Ttl 0 never moves.
        Ttl--;

        if(Ttl < 0)
        {
            DestroyOnLateUpdate();
            return;
        }

        this.transform.Translate(speed.x, speed.y, 0);
    }
}
