/*
 * A dropped treasure that pops up under gravity and lands, then, once theStage.Otomo comes within
 * 64 units, follows a curve to it and takes a place in its box pile through AddBox. OnStart reads
 * the id set by SetTreasureId to decide whether the particle effect shows. SetFinalPos puts a
 * treasure straight into place without the curve. A treasure left 640 units behind the main
 * character is unregistered and released.
 */
using UnityEngine;

public class Treasure : DEGameObject {
	private enum LocalState {
		None,
		Pop,
		Standing,
		JumpToCart,
		InCart,
	}
	
	protected override bool startOnRestart {
		get {
			return true;
		}
	}

	public override int Priority {
		get {
			return 5;
		}
	}
	public override void SetAllSpritesToPause (bool pause)
	{
		ThisSprite.SetPause(pause);
	}
	static Vector3 initPopSpeedBase = new Vector3(8,8,0);
	static Vector3 gravityBase = new Vector3(0,-1,0);
	public SsAnimation Treasure01;
	public SsAnimation Treasure02;
	public SsAnimation Treasure03;
	public SsAnimation Treasure04;
	
	public SsSprite ThisSprite;
	public ItemBaseInterface Temporary;
	private ReboundGravity2DNumber gravity;
	public ParticleSystem Effect;
	bool isEffectActive = false;
	
	LocalState state;
	protected override void OnAwake() {
		base.OnAwake();
		gravity = new ReboundGravity2DNumber(0,11);
	}
	/// <summary>
	/// Shared across all treasures and never reset, so each new one sits 1/32 further along z than
	/// the one before.
	/// </summary>
	static int zcount = 0;
	protected override void OnStart() {
		base.OnStart();
		state = LocalState.Pop;
		
		transform.parent = theStage.SeaLevel;
		var pos = transform.position;
		pos.z += zcount * 0.03125f;
		transform.position = pos;
		zcount ++;
		// Random 0 to 2 per axis, so the launch speed lies between (8,8) and (10,10).
		var balance = new Vector3(Random.Range(0f, 2f), UnityEngine.Random.Range(0f, 2f), 0);

		gravity.SetParameters(transform.localPosition, initPopSpeedBase+balance, gravityBase);
		gravity.OnMoveStoped = () => {
			state = LocalState.Standing;		
		};
		
		// Only ids above zero show the effect.
		if(0 < treasureBoxId) {
			setEffectVisible(true);
		} else {
			setEffectVisible(false);
		}
	}
	float offsetX;
	public void InternalReceiptOfTreasure() {
		theStage.GetMainGameData().AddTreasureData(Temporary, offsetX);
        theStage.SerifProc.OnReceiveTreasure(Temporary);
	}
	public int treasureBoxId;
	public void SetTreasureId(int i) {
		treasureBoxId = i;
		// Ids 0 to 3 pick an animation; other values keep the current one, and playback is limited
		// to one pass either way.
		switch(i) {
		case 0:
			LssProc.SetAnimeSafety(ThisSprite, Treasure01);
			break;
		case 1:
			LssProc.SetAnimeSafety(ThisSprite, Treasure02);
			break;
		case 2:
			LssProc.SetAnimeSafety(ThisSprite, Treasure03);
			break;
		case 3:
			LssProc.SetAnimeSafety(ThisSprite, Treasure04);
			break;
		}
		LssProc.SetPlayCount(1, ThisSprite);
	}
	public void SetFinalPos(float ofx) {
		state = LocalState.InCart;
		Ext.SetParent(this, theStage.Otomo);
		var lpos = transform.localPosition;
		// Same x offset of 13 as the curve's end point in OnFrame.
		lpos.x = ofx-13;

		lpos.y =theStage.Otomo.AddBox(treasureBoxId);
		transform.localPosition = lpos;
	}
	public override void OnFrame() {
		base.OnFrame();
		if(state == LocalState.Pop || state == LocalState.Standing) {
            // Only a treasure still popping or standing can be caught, so the curve starts once.
            if(Vectors.Distance2DIn(theStage.Otomo.gameObject, gameObject, 64)) {
				state = LocalState.JumpToCart;
				// Kept for InternalReceiptOfTreasure, which passes it on with the treasure data.
				offsetX = Random.Range(-5f, 5f);
				transform.parent = theStage.Otomo.transform;
				anime = FloatCache.CreateBezier(transform.localPosition, 
					new Vector2(transform.localPosition.x, 360),
					new Vector2(offsetX-13, theStage.Otomo.AddBox(treasureBoxId)),
					new Vector2(0, 360), 30);
				af = 0;
			}
		}
		switch(state) {
		case LocalState.Pop:
			gravity.OnFrame();
			transform.localPosition = gravity.CurrentValue;
			break;
		case LocalState.JumpToCart:
			// One curve sample per frame; the treasure is in the cart when the samples run out.
			SetLocalPosition(anime[af]);
			af ++;
			if(af >= anime.Length) {
				state = LocalState.InCart;
			}

			break;
		}
		if(Vectors.Distance2DOut(theStage.MainChara.gameObject, gameObject, 640)) {
			var orbitPosX = theStage.MainChara.transform.position;
			// Released only when the main character is to its right, i.e. it has been left behind.
			if(orbitPosX.x - gameObject.transform.position.x > 0) {
				theStage.UnregisterActionInFrame(this);
				ReleaseOnLastUpdate();
			}
				
		}
	}
	
	private void setEffectVisible(bool b) {
		if(b) {
			if(Effect.isPlaying) {
				return;
			}
			ParticleExt.SetActive(Effect, true);
			Effect.Play();
			isEffectActive = true;
		} else {
			if(Effect == null) {
				return;
			}
			Effect.Pause();
			ParticleExt.SetActive(Effect, false);
			isEffectActive = false;
		}
	}
	public void SetParticlePause(bool b) {
		if(Effect == null)
			return;
		if(b) {
			Effect.Pause();
		} else {
			Effect.Play();
		}
	}
	private void bth() {
		state = LocalState.Standing;
	}
	Vector2[] anime;
	int af;
}
