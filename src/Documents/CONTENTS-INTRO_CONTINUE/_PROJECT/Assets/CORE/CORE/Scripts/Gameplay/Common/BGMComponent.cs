/*
 * Plays background music on one AudioSource and keeps its volume tied to the stored BGM volume
 * preference. PlayBGM with a path records the loaded asset bundle in the static currentClip,
 * shared by every instance, and unloads the previous bundle when the music changes. Fading runs on
 * each player update while FaderFlag is set: BGMFader reads the stored volume, steps it, and
 * writes it back through SetBGMVolume, so the preference itself holds the fade's progress.
 */
using UnityEngine;

public class BGMComponent : LocalMono {

	public enum FaderDirection
	{
		FadeIn,
		FadeOut
	}
	public AudioSource BGMSource;
	public static string currentClip;
	private bool volChange=false;

	public bool FaderFlag =false;
	public FaderDirection direction;
	
	public bool isSameBGM(string abpath){
		return BGMComponent.currentClip == abpath;
	}

	protected override void OnAwake (){
		base.OnAwake ();
		var volume = PlayerPrefs.GetFloat(BCPPKeys.BGMVolume, 1.0f);
		this.BGMSource.volume = volume;		
	}

	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();
		if(FaderFlag)BGMFader(direction);
		if(volChange){//プレファレンスの値橋渡し処理
			var volume = PlayerPrefs.GetFloat(BCPPKeys.BGMVolume, 1.0f);
			this.BGMSource.volume = volume;
			volChange = false;
		}
	}

	
	public void PlayBGM (AudioClip clip ,bool isLoop){
		if(clip == null) return;

		BGMSource.clip = clip;

		if(isLoop){
			BGMSource.loop = true;
		}else{
			BGMSource.loop = false;
		}
		BGMSource.Play();
	}

	public void PlayBGM(AudioClip clip,bool isLoop , string abRelPath){
		
		if(clip == null){
			HSDLocalScene.UnloadUnmanagedAssetBundle(BGMComponent.currentClip);
			return;
		}

		// A repeat request for the path already recorded does nothing, so the playing music is not
		// restarted; the old bundle is unloaded only after the new clip has started.
		if(isSameBGM(abRelPath) == false || BGMComponent.currentClip == null){
			BGMSource.clip = clip;
			
			if(isLoop){
				BGMSource.loop = true;
			}else{
				BGMSource.loop = false;
			}
			BGMSource.Play();
			if(BGMComponent.currentClip != null)
				HSDLocalScene.UnloadUnmanagedAssetBundle(BGMComponent.currentClip);

			BGMComponent.currentClip = abRelPath;
		}
	}

	public void SetBGMVolume(float vol){
		PlayerPrefs.SetFloat(BCPPKeys.BGMVolume, vol);
		this.BGMSource.volume = PlayerPrefs.GetFloat(BCPPKeys.BGMVolume, 1.0f);
		volChange = true;	
	}

	public void BGMFader(FaderDirection direction)
	{
		var volume = PlayerPrefs.GetFloat(BCPPKeys.BGMVolume, 1.0f);
		switch(direction)
		{
		case FaderDirection.FadeIn:	
			// Fade-in grows by three times the current volume per second, never less than 0.3 per
			// second: from 0.5 with a 0.02 s frame, 0.5 + 0.5 × 0.06 = 0.53; at 0.95 or above it
			// snaps to 1 and stops.
			volume = volume + Mathf.Max(volume, 0.1f) * Time.deltaTime*3.0f;
			if(0.95f <= volume)
			{
				SetBGMVolume(1.0f);
				FaderFlag = false;
			}else{
				SetBGMVolume(volume);
			}
			break;
		case FaderDirection.FadeOut:
			// Fade-out shrinks by three times the current volume per second, so 0.5 with a 0.02 s
			// frame becomes 0.47; at 0.1 or below it drops to 0 and stops.
			volume = volume - volume * Time.deltaTime*3.0f;
			if(0.1f >= volume)
			{
				SetBGMVolume(0.0f);
				FaderFlag = false;
			}else{
				SetBGMVolume(volume);
			}
			break;
		default:
			break;
		}
		
	}

	public void StopBGMWithUnloadAB(){
		if(string.IsNullOrEmpty(BGMComponent.currentClip))return;
		if(BGMSource == null){return;}
		BGMSource.Stop();
		BGMSource.clip = null;
		HSDLocalScene.UnloadUnmanagedAssetBundle(BGMComponent.currentClip);
		BGMComponent.currentClip = null;
	}
	
	public void SetBGMInitInScene(bool isBGMStop)
	{
		
		// A stored BGMVolumeCursor of 0 leaves the music untouched.
		if(PlayerPrefs.GetInt(BCPPKeys.BGMVolumeCursor, 1) == 0)
		{
			return;
		}else{
			
			if(isBGMStop == false){
				BGMSource.Stop();
				FaderFlag = false;
				SetBGMVolume(1.0f);
			}else if(BGMSource.volume <= 0.5f){
				SimpleFadeIn();
			}
		}
	}

	public void SimpleFadeOut(){
		this.direction = BGMComponent.FaderDirection.FadeOut;
		this.FaderFlag = true;
	}

	public void SimpleFadeIn(){
		this.direction = BGMComponent.FaderDirection.FadeIn;
		this.FaderFlag = true;
	}



}
