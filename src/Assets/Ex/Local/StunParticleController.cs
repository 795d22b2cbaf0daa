/// <summary>
/// Stun controller: play activates the system and starts it, unless it is already playing.
/// </summary>
public class StunParticleController : ParticleControllerBase
{
	public override void PlayMainParticle()
	{
		this.PlayStun();
	}

	public void PlayStun()
	{
		if (this.MainParticle.isPlaying)
		{
			return;
		}
		this.MainParticle.SetActive(true);
		this.MainParticle.Play();
	}
}
