/*
 * Wraps one ParticleSystem. A pause records whether it was playing, so resume restarts only
 * effects that were running.
 */
using UnityEngine;

public class ParticleControllerBase
{
	public bool IsPlaying
	{
		get
		{
			return this.MainParticle.isPlaying;
		}
	}

	public void StopParticle()
	{
		if (this.MainParticle == null)
		{
			return;
		}
		this.MainParticle.Pause();
		this.MainParticle.SetActive(false);
	}

	public virtual void PlayMainParticle()
	{
	}

	public void PauseParticleStoringState()
	{
		this.storedState = this.IsPlaying;
		this.MainParticle.Pause();
	}

	public void ResumeParticleStoredState()
	{
		if (this.storedState)
		{
			this.MainParticle.Play();
		}
	}

	public void SetParticlePause(bool b)
	{
		if (b)
		{
			this.PauseParticleStoringState();
		}
		else
		{
			this.ResumeParticleStoredState();
		}
	}

	public ParticleSystem MainParticle;

	/// <summary>
	/// Set only by PauseParticleStoringState, so a resume with no earlier pause sees false and does
	/// nothing.
	/// </summary>
	private bool storedState;
}
