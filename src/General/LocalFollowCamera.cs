/*
 * Each LateUpdate, sets this object's x to FollowRatio times the main camera's x, shifted by whole
 * Range steps of the remaining gap, then calls OnPositionRecalculated. For example, camera x 100,
 * ratio 0.5 and Range 30 give 50 + 1*30 = 80.
 */
using UnityEngine;

public class LocalFollowCamera : LocalMono {
	public float Range;
	public float FollowRatio;

	public System.Action OnPositionRecalculated = () => {};

	protected override void OnLateUpdate () {
		base.OnLateUpdate ();

		var mx = Camera.main.transform.position.x*FollowRatio;
		var dx = Camera.main.transform.position.x - mx;
		var dz = Mathf.FloorToInt(Mathf.Abs(dx/Range));
		var vx = mx + dz*Range*(mx == 0 ? Mathf.Sign(Camera.main.transform.position.x) : Mathf.Sign(mx))*Mathf.Sign(FollowRatio);

		var myt = transform.position;
		myt.x = vx;
		transform.position = myt;

		OnPositionRecalculated();
	}
}
