/*
 * Fades a full-screen UI Image by changing its alpha on each player update. PlayFadeIn and
 * PlayFadeOut reset a frame counter and store a callback. OnPlayerUpdate then steps the alpha over
 * 16 updates, and on the next update it stops, hides the image after a fade-in, and runs the
 * callback. The Set methods jump straight to a fixed colour and cancel a running fade without
 * calling its callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICanvasFader : LocalMono
{
	protected override void OnAwake()
	{
		base.OnAwake();
		this.isPlaying = false;
	}

	public void SetHalfBlack()
	{
		this.isPlaying = false;
		this.state = UICanvasFader.LocalState.None;
		Color color = this.ThisUIImage.color;
		color.a = 0.5f;
		this.ThisUIImage.color = color;
	}

	public void SetFullBlack()
	{
		this.isPlaying = false;
		this.state = UICanvasFader.LocalState.None;
		Color color = this.ThisUIImage.color;
		color.a = 1f;
		this.ThisUIImage.color = color;
	}

	/// <summary>
	/// Makes the image black but transparent, so a later fade-out darkens to black.
	/// </summary>
	public void SetFullBlackToFadeout()
	{
		this.isPlaying = false;
		this.state = UICanvasFader.LocalState.None;
		this.ThisUIImage.color = Color.black;
		Color color = this.ThisUIImage.color;
		color.a = 0f;
		this.ThisUIImage.color = color;
	}

	public void SetFullWhite()
	{
		this.isPlaying = false;
		this.state = UICanvasFader.LocalState.None;
		this.ThisUIImage.color = Color.white;
		Color color = this.ThisUIImage.color;
		color.a = 1f;
		this.ThisUIImage.color = color;
	}

	public void PlayFadeOut(Action onFinished)
	{
		// This does not re-enable the image. After a fade-in has disabled it, call
		// SetFaderEnable(true) first or the fade will not show.
		this.currentFrame = 0;
		this.isPlaying = true;
		this.state = UICanvasFader.LocalState.FadeOut;
		// Replaces any pending callback, so a fade interrupted this way never reports its end.
		this.onFadingFinished = onFinished;
	}

	public void PlayFadeIn(Action onFinished)
	{
		this.currentFrame = 0;
		this.isPlaying = true;
		this.state = UICanvasFader.LocalState.FadeIn;
		this.onFadingFinished = onFinished;
	}

	public void SetFaderEnable(bool b)
	{
		this.ThisUIImage.enabled = b;
	}

	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();
		if (!this.isPlaying)
		{
			return;
		}
		// Frames 0 to 15 set the alpha, so a fade-out goes 0/15, 1/15, … 15/15 = 1, and a fade-in
		// goes from 1 down to 0. The finish happens on the 17th update.
		if (this.currentFrame > 15)
		{
			this.isPlaying = false;
			if (this.state == UICanvasFader.LocalState.FadeIn)
			{
				this.SetFaderEnable(false);
			}
			if (this.onFadingFinished != null)
			{
				this.onFadingFinished();
			}
			return;
		}
		Color color = this.ThisUIImage.color;
		if (this.state == UICanvasFader.LocalState.FadeIn)
		{
			color.a = (float)(15 - this.currentFrame) / 15f;
		}
		else if (this.state == UICanvasFader.LocalState.FadeOut)
		{
			color.a = (float)this.currentFrame / 15f;
		}
		this.ThisUIImage.color = color;
		this.currentFrame++;
	}

	private const int AnimeFrame = 15;

	public Image ThisUIImage;

	private int currentFrame;

	private bool isPlaying;

	private Action onFadingFinished;

	private UICanvasFader.LocalState state;

	private enum LocalState
	{
		None,
		FadeIn,
		FadeOut
	}
}
