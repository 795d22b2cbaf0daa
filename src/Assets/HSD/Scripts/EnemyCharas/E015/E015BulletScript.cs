/*
 * Feather bullet. SetStatus aims it at the target shifted horizontally by Offset and rotates its
 * sprite to match, and after that it moves 25 units per frame along that fixed direction. It stops
 * moving once it is below the sea level.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E015BulletScript : BulletBaseScript
{
	#region member variables

	public float Offset;

	Vector2 vel;

	#endregion member variables

	#region implements BulletBaseScript

	public override void SetStatus (GameObject dst)
	{
		base.SetStatus (dst);

		// 物を避けるので実際にいる方向と弾の角度はちょっとずれる

		var offsetVector = new Vector3(Offset, 0, 0);
		var diff = dst.transform.position - this.transform.position + offsetVector;
		diff.Normalize();

		// 3π/4 radians is added to the heading, and the result is converted to degrees for
		// Rotate2D.
		float rad = Mathf.Atan2(diff.y, diff.x) + (Mathf.PI * 3f / 4f);

		ThisSprite.transform.localRotation = Quaternion.identity;
		ThisSprite.Rotate2D(rad * 180f / Mathf.PI);

        vel = diff * 25f;
	}

    protected override void OnMainProcess ()
	{
		base.OnMainProcess ();

		// 水の下ならもう動かない
        Vector3 level = Parent.theStage.SeaLevel.transform.position;
        if (level.y > this.transform.position.y)
            return;

        transform.Translate(vel);
	}

	#endregion implements BulletBaseScript

}
