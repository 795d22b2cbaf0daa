using UnityEngine;

public class E125BulletScript : BulletBaseScript
{
	private enum LocalState {
		None,
		Shooting,
		Staying,
		Ground,
		ReadyToRemove
	}
	
	Vector2 Vel;

	enum E125BulletState {
		None,
		ReadyToRemove
	}

	E125BulletState bState;
	bool isExpPlaying;
	bool isTailPlaying;

	private bool expFlag;

	public ParticleControllerBase exp;
	ParticleControllerBase tail;

	protected override void OnStart ()
	{
		expFlag = false;

		bState = E125BulletState.None;

		var owner = Parent as E125Script;

		if(owner == null) {
			return;
		}

		base.OnStart();

		// Particles are fetched once and kept, so restarting this bullet reuses them. An exp that
		// was already assigned is also kept.
		if(tail == null) {
			tail = theStage.ParticleSources.ProvideDarkTailParticle(transform);
		}

		if(exp == null) {
			exp = theStage.ParticleSources.ProvideDarkExpParticle(transform);
		}

		LssProc.SetMeAndRendererEnable(ThisSprite, true);
		tail.PlayMainParticle();
		exp.StopParticle();
	}
	
	public override void OnFrame ()
	{
		base.OnFrame ();
		
		var state = bState;
		switch(state) {
		case E125BulletState.None:
		{
			break;
		}
			
		case E125BulletState.ReadyToRemove:
		{
			// Removal waits until the explosion particle has stopped, so the explosion is not cut
			// off.
			if(exp.IsPlaying) {
				break;
			}
			theStage.UnregisterBullet(this);
			ReleaseOnLastUpdate();
			
			bState = E125BulletState.None;
			break;
		}
		}
		
	}
	
	public override void CollidedWithMainChar (MovingChara targetChar, HSDCharaState state)
	{
		base.CollidedWithMainChar (targetChar, state);
		LssProc.SetMeAndRendererEnable(ThisSprite, false);
		tail.StopParticle();
		exp.PlayMainParticle();

		// The hit sound is skipped when the character is guarding.
		if(!targetChar.GetIsGuarding()) {
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE20);
		}
	}
	
	protected override void OnMainProcess ()
	{
		base.OnMainProcess ();
		
		Vector3 pos = Parent.theStage.SeaLevel.transform.position;
		if(pos.y > transform.position.y) {
			onGrounded();
			return;
		}
		
		transform.Translate(Vel);
	}

	public override void SetStatus (GameObject dst)
	{
		base.SetStatus (dst);

		var vTo = dst.transform.position - transform.position;
		vTo.Normalize();

		ThisSprite.transform.localRotation = Quaternion.identity;
		// The direction to dst is normalised and scaled to 35 per OnMainProcess call. For example,
		// an offset of (-300, -400) becomes (-0.6, -0.8) and gives Vel (-21, -28). The z part is
		// dropped by the Vector2 conversion.
		Vel = vTo * 35f;
	}


	void onGrounded ()
	{
		// expFlag stops the explosion from restarting while the bullet stays below sea level on
		// later frames. OnStart clears it.
		if(expFlag) {
			return;
		}
		expFlag = true;
		LssProc.SetMeAndRendererEnable(ThisSprite, false);
		tail.StopParticle();
		exp.PlayMainParticle();
		bState = E125BulletState.ReadyToRemove;
	}		

	public override void SetParticlePause (bool b)
	{
		base.SetParticlePause (b);

		if(b) {
			// Which particles were playing at pause time is remembered, so resuming restarts only
			// those.
			isExpPlaying = exp.IsPlaying;
			isTailPlaying = tail.IsPlaying;

			if(exp.IsPlaying) {
				exp.MainParticle.Pause();
			}
			
			if(tail.IsPlaying) {
				tail.MainParticle.Pause();
			}
		}
		else {
			if(isExpPlaying) {
				exp.MainParticle.Play();
			}

			if(isTailPlaying) {
				tail.MainParticle.Play();
			}

		}
	}

}
