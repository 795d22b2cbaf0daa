/// <summary>
/// Poison controller: play activates the system and starts it, unless it is already playing.
/// </summary>
public class PoisonParticleController : ParticleControllerBase
{
	public override void PlayMainParticle()
	{
		this.PlayPoision();
	}

	public void PlayPoision()
	{
		if (this.MainParticle.isPlaying)
		{
			return;
		}
		this.MainParticle.SetActive(true);
		this.MainParticle.Play();
	}
}
