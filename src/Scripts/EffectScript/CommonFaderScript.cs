/*
 * Animates the alpha of a coloured plane for screen fades and also holds static half-black and
 * full-colour overlays. Each Play or Set call first picks the colour and state, and OnPlayerUpdate
 * then advances a running fade by one step per update and calls the callback once it is done. The
 * Set* methods stop any running fade. The half-black overlay also keeps a stack of earlier z
 * positions, so pushes and pops can be nested.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/** フェード
  */
public class CommonFader : LocalMono {
	private const int DefaultAnimeFrame = 15;
	public LocalSinglePolygonColored FadePlane;
	private int AnimeFrame;
	private int currentFrame;
	private bool isPlaying;
	private Action onFadingFinished;
  private float halfBlack = 0.75f;
  /// <summary>
  /// Each saved value is the plane's z position from before a PushPlayHalfBlack call.
  /// </summary>
  private Stack<float> history;
	//	---------------------------------
	
	private enum LocalState {
		None,
		FadeIn,
		FadeOut
	}
	private LocalState state;
	
	//	---------------------------------
	
  protected override void OnReset()
  {
    base.OnReset();
    FadePlane = GetComponent<LocalSinglePolygonColored>();
  }
	protected override void OnAwake() {
		base.OnAwake();
		isPlaying = false;
		AnimeFrame = DefaultAnimeFrame;
    history = new Stack<float>();
	}
  
  public void PopPlayHalfBlack()
  {
    // With an empty stack, a pop does nothing, so extra pops are harmless.
    if (history.Count == 0)
    {
      return;
    }
    
    PlayHalfBlack(history.Pop());
  }
  
  public void PushPlayHalfBlack(float zpos)
  {
    // The current z is saved before the plane moves, so that PopPlayHalfBlack can put it back.
    history.Push(this.transform.localPosition.z);
    PlayHalfBlack(zpos);
  }
  
  public void PlayHalfBlack()
  {
    PlayHalfBlack(this.transform.localPosition.z);
  }

  public void PlayHalfBlack(float zpos)
  {
    this.SetGameObjectActive(true);
    // Only the alpha changes here, to 0.75, and the plane keeps its present RGB.
    SetHalfBlack();
    this.SetLocalPositionZ(zpos);
    GetComponent<Renderer>().enabled = true;
  }

  public void PlayFadeoutToFullWhite(Action onFadeouted)
  {
    this.SetGameObjectActive(true);
    PlayFadeOut(onFadeouted);
    // PlayFadeOut has just set a transparent black. This call replaces it with transparent white
    // but also clears isPlaying and state, which is why the next two lines must follow it.
    SetFullWhiteToFadeout();
    isPlaying = true;
    state = LocalState.FadeOut;
  }
  
  public void SetHalfBlack()
  {
    isPlaying = false;
    state = LocalState.None;
    var newcol = FadePlane.BaseColor;
    newcol.a = this.halfBlack;
    FadePlane.BaseColor = newcol;
    FadePlane.SetDirtyFlag();
  }
  
  public void SetFullWhite()
  {
    isPlaying = false;
    state = LocalState.None;
    var newcol = Color.white;
    newcol.a = 1f;
    FadePlane.BaseColor = newcol;
    FadePlane.SetDirtyFlag();
  }

  public void SetFullWhiteToFadeout()
  {
    isPlaying = false;
    state = LocalState.None;
    var newcol = Color.white;
    newcol.a = 0f;
    FadePlane.BaseColor = newcol;
    FadePlane.SetDirtyFlag();
  }

  public void SetFullBlackToFadeout()
  {
    isPlaying = false;
    state = LocalState.None;
    var newcol = Color.black;
    newcol.a = 0f;
    FadePlane.BaseColor = newcol;
    FadePlane.SetDirtyFlag();
    FadePlane.ForceOnDraw(this);
  }
  
  public void SetFullBlack()
  {
    isPlaying = false;
    state = LocalState.None;
    var newcol = Color.black;
    newcol.a = 1f;
    FadePlane.BaseColor = newcol;
    FadePlane.SetDirtyFlag();
  }
  
  /** フェードアウト
    * シーン切り替え pattern2
    */
	public void PlayFadeOut(Action onFinished) {
    SetFullBlackToFadeout();
    
		this.SetGameObjectActive(true);
		GetComponent<Renderer>().enabled = true;
		// With the default 15 frames, alpha steps from 0/15 up to 15/15 across 16 updates, and the
		// callback runs on the 17th.
		currentFrame = 0;
		isPlaying = true;
		state = LocalState.FadeOut;
		onFadingFinished = onFinished;
	}
  
  /** フェードイン
    * シーン切り替え pattern1
    */
  public void PlayFadeIn(Action onFinished) {
    // The colour is not reset and the renderer is not enabled here, so the plane fades down from
    // whatever it shows now.
    currentFrame = 0;
    isPlaying = true;
    AnimeFrame = CommonFader.DefaultAnimeFrame;
    state = LocalState.FadeIn;
    onFadingFinished = onFinished;
  }
  
  /** フェードイン 特殊
    * シーン切り替え pattern3
    */
  public void PlayFadeInSpecial(Action onFinished, int animeFrame = DefaultAnimeFrame) {
    PlayFadeIn(onFinished);
    // This must come after PlayFadeIn, because PlayFadeIn resets AnimeFrame to the default.
    AnimeFrame = animeFrame;
  }
	
	protected override void OnPlayerUpdate() {
		base.OnPlayerUpdate();
		if (!isPlaying) {
			return;
		}
		// After finishing, the frame count goes back to the default, so a custom length lasts for
		// one fade only.
		if (currentFrame > AnimeFrame) {
			isPlaying = false;
			AnimeFrame = CommonFader.DefaultAnimeFrame;
			if (state == LocalState.FadeIn) {
				// A finished fade-in leaves alpha at 0, so the renderer is turned off.
				GetComponent<Renderer>().enabled = false;
			}
			onFadingFinished();
      
			return;
		}
		var newcol = FadePlane.BaseColor;
		switch (state) {
		case LocalState.FadeIn:
			// Alpha falls from 1 at frame 0 to 0 at frame AnimeFrame; for example, 15 frames give
			// 1, 14/15, and so on down to 0.
			newcol.a = (float)(AnimeFrame - currentFrame) / AnimeFrame;
			break;

		case LocalState.FadeOut:
			newcol.a = (float)currentFrame / AnimeFrame;
			break;
			
		default:
			break;
		}
		FadePlane.BaseColor = newcol;
		FadePlane.SetDirtyFlag();
		currentFrame += 1;
	}
}
