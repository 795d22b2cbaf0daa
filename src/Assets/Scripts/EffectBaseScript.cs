/*
 * Base for effects that, when ParentEnemy is set, move to the enemy's position plus
 * PositionFromParentEnemy on every frame. Without a parent they stay where they were placed.
 */
using UnityEngine;

public class EffectBaseScript : DEGameObject {

    public EnemyScript ParentEnemy;
    public Vector3 PositionFromParentEnemy = new Vector3( 0, 0, 0 );

    public override void OnFrame()
    {
        base.OnFrame();
        
        if (ParentEnemy != null)
        {
            transform.position = ParentEnemy.transform.position + PositionFromParentEnemy;
        }

    }

    protected override void OnStart()
    {
        base.OnStart();
    }
    protected override bool startOnRestart
    {
        get { return true; }
    }

    public override void OnRelease()
    {
        base.OnRelease();
    }
    public override int Priority
    {
        get { return 6; }
    }
}
