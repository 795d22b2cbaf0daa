/*
 * Plays sound effects from Sources on a fixed pool of AudioSource channels and runs looping sounds
 * on separate sources. Init must run before PlayWav, which returns early while the channel list is
 * null. Every one-shot play stamps its channel with a playing id that wraps from 100 back to 0;
 * when all channels are busy, these ids let the code find the oldest playing sound. Loop sources
 * are shared through AudioMaster.ThisInstance.LoopAudioDic, keyed by SEId.
 */
using UnityEngine;
using System;

[System.Serializable]
public class AudioGroup{

	/// <summary>
	/// Playing ids cycle through 0..100; 50 is half that span and is used to tell a wrapped id from
	/// an older one.
	/// </summary>
	const int maxPlayingId = 100;

	public int CurrentPlayingId;
	public AudioClip[] Sources;
	public int[] Priority;
	AudioInfo[] sourceSeList;
	int currentCh;
	int channelNum;
	public int PlayingSeCount;

	GameObject obj;
	GameObject loopObj;

	public AudioGroup(){
		
	}

	public void Init(int ch){
		channelNum = ch;
		sourceSeList = new AudioInfo[channelNum];
		for (int i = 0; i < channelNum; i++) {
			sourceSeList [i] = new AudioInfo ();
		}
	
		// The first three sounds get ids 98, 99 and 100, and the fourth gets 0 after the wrap in
		// PlayWav.
		CurrentPlayingId = maxPlayingId - 2;
	}

	/// <summary>
	/// Recounts playing channels and marks each idle channel with priority -1.
	/// </summary>
	public void Update(){	
		PlayingSeCount = 0;

		for (int i = 0; i < channelNum; i++) {
			if (sourceSeList [i].Audio == null) {
				continue;
			}
			if (sourceSeList [i].Audio.isPlaying == false) {
				sourceSeList [i].Priority = -1;
			} else {
				PlayingSeCount++;
			}
		}
	}

	/// <summary>
	/// Only channels playing right now are changed: each gets vol times the saved SE volume (1 when
	/// unset), while idle channels keep their old volume.
	/// </summary>
	public void SetVolume(float vol){
		for (int i = 0; i < channelNum; i++) {
			if (sourceSeList [i].Audio == null) {
				continue;
			}
			if (sourceSeList [i].Audio.isPlaying == true) {
              var sevol = PlayerPrefs.GetFloat(BCPPKeys.SEVolume, 1f);
                sourceSeList [i].Audio.volume = vol*sevol;
			}
		}
	}

	/// <summary>
	/// Reuses any AudioSource on the loop object that is not yet registered in LoopAudioDic and
	/// adds a new one only when all are taken. The first call creates the LoopSound object under
	/// SERoot.
	/// </summary>
	AudioSource getAudioSourceForLoop(){
		if (loopObj != null) {
			foreach (var s in loopObj.GetComponents<AudioSource> ()) {
				if (!AudioMaster.ThisInstance.LoopAudioDic.ContainsValue (s)) {
					return s;
				}
			}
			var extraSource = loopObj.AddComponent<AudioSource> ();
			extraSource.playOnAwake = false;
			return extraSource;
		}

		loopObj = new GameObject("LoopSound");
		loopObj.transform.SetParent (HSDLocalScene.PersistentSingleton.SERoot.transform, false);
		loopObj.AddComponent<AudioSource> ();
		loopObj.GetComponent<AudioSource>().playOnAwake = false;

		return loopObj.GetComponent<AudioSource> ();
	}

	/// <summary>
	/// Creates the Sound object lazily with channelNum sources and keeps it across scene loads. The
	/// first idle channel wins and takes the requested priority and current playing id.
	/// </summary>
	AudioSource getAudioSource(int prio){

		if (obj == null) {
			obj = new GameObject ("Sound");
			obj.transform.SetParent (HSDLocalScene.PersistentSingleton.SERoot.transform, false);
			UnityEngine.Object.DontDestroyOnLoad (obj);
			for (int i = 0; i < channelNum; i++) {
				sourceSeList [i].Priority = 0;
				sourceSeList [i].Audio = obj.AddComponent<AudioSource> ();
				obj.GetComponent<AudioSource> ().playOnAwake = false;
			}
		}

		for (int i = 0; i < channelNum; i++) {
			if (sourceSeList [i].Audio == null) {
				continue;
			}
			if (sourceSeList [i].Audio.isPlaying == false) {
				sourceSeList [i].Priority = prio;
				currentCh = i;
				sourceSeList [i].PlayingId = CurrentPlayingId;

				return sourceSeList [i].Audio;
			}
		}

		//ちゃんと再生できない場合

		//プライオリティが一番低いのにする プライオリティ０だったら最も古いのに上書き
		if (prio == 0) {
			int tempPri=-1;
			int tempId=-1;
			for (int i = 0; i < channelNum; i++) {
				if (sourceSeList [i].Audio == null) {
					continue;
				}
				if(sourceSeList[i].Audio.isPlaying==true){
					if(tempPri<0){
						tempPri = sourceSeList[i].PlayingId;
						tempId = i;
					}else if(Mathf.Abs(tempPri-sourceSeList[i].PlayingId)<(maxPlayingId/2) && tempPri> sourceSeList[i].PlayingId ||
						Mathf.Abs(tempPri-sourceSeList[i].PlayingId)>(maxPlayingId/2) && tempPri< sourceSeList[i].PlayingId ){
						tempPri = sourceSeList[i].PlayingId;
						tempId=i;
					}
				}
			}
			sourceSeList[tempId].PlayingId = CurrentPlayingId;
			return sourceSeList[tempId].Audio;
		}

		// canChange becomes true only while a later playing channel is being scanned and the
		// current candidate's priority is at least prio. If it stays false, null is returned and
		// PlayWav drops the sound.
		int tempPri2=-1;
		int tempId2 = -1;
		bool canChange = false;
		for (int i = 0; i < channelNum; i++) {
			if (sourceSeList [i].Audio == null) {
				continue;
			}
			if(sourceSeList[i].Audio.isPlaying==true){

				if(tempPri2<0){
					tempId2 = i;
					tempPri2 = sourceSeList[i].PlayingId;;
				}else{
					if(prio <= sourceSeList[tempId2].Priority){
						canChange = true;
						if(Mathf.Abs(tempPri2-sourceSeList[i].PlayingId)<maxPlayingId/2 && tempPri2> sourceSeList[i].PlayingId ||
							Mathf.Abs(tempPri2-sourceSeList[i].PlayingId)>maxPlayingId/2 && tempPri2< sourceSeList[i].PlayingId ){
							tempPri2 = sourceSeList[i].PlayingId;
							tempId2=i;
						}
					}
				}
			}
		}

		if (canChange == true) {
			sourceSeList [tempId2].PlayingId = CurrentPlayingId;
			return sourceSeList [tempId2].Audio;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Returns without playing unless the saved SEVolumeCursor value is 1, which is also the
	/// default. The priority comes from Priority[seNo] and falls back to 0 when the array is
	/// missing or too short.
	/// </summary>
	public void PlayWav(int seNo,AudioMaster.SEId seId,bool isLoop){
        if (PlayerPrefs.GetInt(BCPPKeys.SEVolumeCursor, 1) != 1)
        {
			return;
		}
		if (sourceSeList == null) {
			return;
		}
		int prio=0;
		if (Priority == null) {
			prio = 0;
		} else {
			if(Priority.Length>seNo){
				prio = Priority[seNo];
			}else{
				prio = 0;
			}
		}
	
		// The first request for an seId takes a source and registers it. Later requests replay
		// that registered source with the clip it already has.
		if (isLoop == true) {
			if(AudioMaster.ThisInstance.LoopAudioDic.ContainsKey(seId)==false){
				var loopAS = getAudioSourceForLoop ();
				AudioMaster.ThisInstance.LoopAudioDic.Add(seId,loopAS);
				loopAS.transform.position =  Camera.main.transform.position;
				loopAS.clip = Sources [seNo];
				loopAS.loop = isLoop;
				loopAS.Play ();
			}else{
				AudioMaster.ThisInstance.LoopAudioDic[seId].Play();
			}

		} else {
			
			AudioSource a = getAudioSource (prio);
       
			if (a == null) {
				return;
			}
			// The increment comes after the channel was stamped, so the channel holds the id from
			// before the increment.
			CurrentPlayingId++;
			if (CurrentPlayingId > maxPlayingId) {
				CurrentPlayingId = 0;
			}
			a.transform.position = Camera.main.transform.position;
			a.clip = Sources [seNo];
			a.loop = false;
			a.Play ();
		}
	}
}
