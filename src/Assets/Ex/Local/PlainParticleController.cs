/// <summary>
/// Plays its system, activating it first, unless it is already playing.
/// </summary>
public class PlainParticleController : ParticleControllerBase
{
	public override void PlayMainParticle()
	{
		if (this.MainParticle.isPlaying)
		{
			return;
		}
		this.MainParticle.SetActive(true);
		this.MainParticle.Play();
	}
}
