/*
 * Smoke controller whose play resets the system to a 64-particle cap and a low emission rate, then
 * restarts it.
 */
using UnityEngine;

public class CrashSmokeParticleController : ParticleControllerBase
{
	public override void PlayMainParticle()
	{
		this.PlaySmoke();
	}

	public void PlaySmoke()
	{
		if (this.MainParticle.isPlaying)
		{
			return;
		}
		this.MainParticle.maxParticles = 64;
		this.MainParticle.emissionRate = 0.05f;
		this.MainParticle.Clear();
		this.MainParticle.Simulate(0f, true, true);
		this.MainParticle.Play();
	}
}
