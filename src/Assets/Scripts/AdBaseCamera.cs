/*
 * Sets up its camera as a 2D camera with the value 480. It then moves AdBaseL to a local Y of
 * minus the camera's orthographic size, which is the bottom edge of the view relative to the
 * camera centre.
 */
using UnityEngine;

/**
	* 
	* AdBaseCamera.cs
	* 
	* カメラ単位でディスプレイの広告位置を決めて移動させるスクリプトと
	* コンポーネントです。
**/

public class AdBaseCamera : LocalMono {
	
	public Camera This;
	public GameObject AdBaseL;

	protected override void OnStart ()
	{
		base.OnStart ();
		LocalCamera.SetCamera2D (this.This, 480f);
		float adOffset = LocalAnchorPoints.BottomOffsetOnAd (this.This);
		float newY = this.This.orthographicSize;
		// ここでアンカーをずらす
		Ext.SetLocalPositionY (AdBaseL.transform, -newY);
	}
}
