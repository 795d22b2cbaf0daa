/*
 * Plays one-shot jingles through a lazily created shared instance, lowering the game's other audio
 * while a jingle sounds and restoring it afterward. Each public Play method first stops any
 * running jingle, then starts a coroutine on the caller's MonoBehaviour and keeps its handle so
 * ForceStop can cancel it. The coroutines poll JingleSource once per frame and restore other
 * sounds once it has finished. The audio sources and clips are public fields that the Play
 * coroutines use without null checks.
 */
using UnityEngine;
using System.Collections;

public class JingleMaster 
{
	static JingleMaster theInstance;

	public AudioSource JingleSource;
	public AudioSource BGMSourceDiversion;
	public AudioClip jingle01;	
	public AudioClip jingle02;
	public AudioClip jingle03;
	public AudioClip jingle04;
	/// <summary>
	/// True once other sounds have been restored after a jingle; setOtherSoundsVolume(true) clears
	/// it again.
	/// </summary>
	private bool resetOtherSoundVol = false;
	private static string currentClip;
	private bool forceStopCoroutine;
	private MonoBehaviour jingleRunner;
	private Coroutine jingleCoroutine;

	public static JingleMaster GetInstance(){
		if (theInstance == null){
			theInstance = new JingleMaster();	
		}
		
		return theInstance;
	}

	public void PlayJ1ToJ2(MonoBehaviour mono){
		this.ForceStop();
		jingleRunner = mono;
		jingleCoroutine = mono.StartCoroutine(playJingle01To02Proc());
	}
	public void PlayJ3(MonoBehaviour mono){
		this.ForceStop();
		jingleRunner = mono;
		jingleCoroutine = mono.StartCoroutine(playJingle03Proc());
	}
	public void PlayJ4(MonoBehaviour mono){
		this.ForceStop();		
		jingleRunner = mono;
		jingleCoroutine = mono.StartCoroutine(playJingle04Proc());
	}
	public void ForceStop(){
		this.forceStopCoroutine = true;
		if(jingleCoroutine != null && jingleRunner != null){
			jingleRunner.StopCoroutine(jingleCoroutine);
		}
		jingleCoroutine = null;
		this.JingleSource.Stop();
		this.forceStopCoroutine = false;
	}

	private IEnumerator playJingle01To02Proc()
	{
		// Plays nothing unless the stored jingle setting is 1, which is also the default when the
		// key is unset.
		if(PlayerPrefs.GetInt(BCPPKeys.JingleVolumeCursor, 1) != 1){yield break;}
		
		JingleSource.clip = jingle01;
		JingleSource.loop = false;
		
		BGMSourceDiversion.clip = jingle02;
		BGMSourceDiversion.loop = true;
		
		setOtherSoundsVolume(true);
		BGMSourceDiversion.Stop();
		JingleSource.Play();
		
		// Each frame restores other sounds; after jingle01 ends, the looping jingle02 is started
		// on BGMSourceDiversion, and the loop exits once it is playing or when Play fails to start
		// it.
		while(BGMSourceDiversion.isPlaying == false){
			setOtherSoundsVolume(false);
			observeOtherSoundsVolume();
			
			if(JingleSource.isPlaying == false && BGMSourceDiversion.isPlaying == false){
				BGMSourceDiversion.Play();
				if(BGMSourceDiversion.isPlaying == false){
					break;
				}else{
					yield return null;				
				}
			}else{
				yield return null;	
			}
			if(this.forceStopCoroutine)break;
		}
	}
	
	
	
	private IEnumerator playJingle03Proc()
	{
		if(PlayerPrefs.GetInt(BCPPKeys.JingleVolumeCursor, 1) != 1){yield break;}
		
		JingleSource.clip = jingle03;
		JingleSource.loop = false;
		
		setOtherSoundsVolume(true);
		JingleSource.Play();
		
		while(true){
			observeOtherSoundsVolume();
			
			if(JingleSource.isPlaying == false){
				break;
			}else{
				yield return null;				
			}
			if(this.forceStopCoroutine)break;
		}
	}
	
	private IEnumerator playJingle04Proc()
	{
		if(PlayerPrefs.GetInt(BCPPKeys.JingleVolumeCursor, 1) != 1){yield break;}
		
		JingleSource.clip = jingle04;
		JingleSource.loop = false;
		
		setOtherSoundsVolume(true);
		JingleSource.Play();
		
		while(true){
			observeOtherSoundsVolume();
			
			if(JingleSource.isPlaying == false){
				break;
			}else{
				yield return null;				
			}
			if(this.forceStopCoroutine)break;
		}
	}

	private void observeOtherSoundsVolume(){
		// Restores other sounds only the first time the jingle is found stopped, so the BGM
		// fade-in is not retriggered every frame.
		if(JingleSource.isPlaying == false){
			if(resetOtherSoundVol == false)
				setOtherSoundsVolume(false);
		}
	}

	/// <summary>
	/// True lowers BGM to 0.1 and flags a jingle on AudioMaster; false clears that flag and starts
	/// a BGM fade-in. Each step is skipped when its volume preference is exactly zero.
	/// </summary>
	private void setOtherSoundsVolume(bool b){
		if(b)
		{
			if(!this.isSEOff()){
				AudioMaster.ThisInstance.isJinglePlay = true;
			}
			if(!this.isBGMOff()){
				HSDLocalScene.PersistentSingleton.BgmComponent.SetBGMVolume(0.1f);
			}
			resetOtherSoundVol = false;
		}else{
			if(!this.isSEOff()){
				AudioMaster.ThisInstance.isJinglePlay = false;
			}
			if(!this.isBGMOff()){
				BGMComponent b_ = HSDLocalScene.PersistentSingleton.BgmComponent;
				b_.direction = BGMComponent.FaderDirection.FadeIn;
				b_.FaderFlag = true;
			}
			resetOtherSoundVol = true;
		}
	}

	private bool isBGMOff(){
		var volume = PlayerPrefs.GetFloat(BCPPKeys.BGMVolume, 1.0f);
		
		return (volume == 0.0f);
	}
	private bool isSEOff(){
		var volume = PlayerPrefs.GetFloat(BCPPKeys.SEVolume, 1.0f);
		
		return (volume == 0.0f);
	}

	public void SetJingleVolume (float vol){
		// The value is stored first and then read back, so JingleSource gets the same value that
		// was persisted.
		PlayerPrefs.SetFloat(BCPPKeys.JingleVolume, vol);
		var volume = PlayerPrefs.GetFloat(BCPPKeys.JingleVolume, 1.0f);
		this.JingleSource.volume = volume;
	}

	public void StopJingleWithUnloadAB(){
		if(JingleSource != null){
			JingleSource.Stop();
		}

		// Unloads the asset bundles for jingles 1 to 4 even when JingleSource was never assigned.
		HSDLocalScene.UnloadUnmanagedAssetBundle(AudioSourceMaster.GetJingle(1));
		HSDLocalScene.UnloadUnmanagedAssetBundle(AudioSourceMaster.GetJingle(2));
		HSDLocalScene.UnloadUnmanagedAssetBundle(AudioSourceMaster.GetJingle(3));
		HSDLocalScene.UnloadUnmanagedAssetBundle(AudioSourceMaster.GetJingle(4));
	}

}
