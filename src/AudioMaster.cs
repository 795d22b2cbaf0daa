/*
 * Central sound-effect player: a singleton MonoBehaviour that owns four AudioGroup instances,
 * turns each play request into a group and slot, and each frame rescales group volume by how many
 * effects are sounding. Awake publishes the instance, Start initializes the groups, and Update
 * polls them. Requests arrive as an SEId, as an explicit group/slot pair, or as a "GG?SSS" string,
 * and all three PlayWav paths end in AudioGroup.PlayWav. It also stops looped sources tracked in
 * LoopAudioDic, and it clamps user volume settings and stores them in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AudioMaster : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently awoken instance, so it is null until some AudioMaster has
	/// run Awake.
	/// </summary>
	public static AudioMaster ThisInstance;
	
	public UnityEngine.AudioClip AC01;
	
	/// <summary>
	/// Indexed directly by group number; Start and the SEId switch use indexes 0 to 3, so at least
	/// four entries must be assigned.
	/// </summary>
	public AudioGroup[] Groups;

	private float INIT_VOLUME = 1.0f;
	/// <summary>
	/// While true, Update leaves group volumes unchanged.
	/// </summary>
	public bool isJinglePlay = false;
	/// <summary>
	/// Base volumes by effect count: Update reads entry playingSeCount - 1, so these twenty entries
	/// cover 1 to 20 simultaneous effects.
	/// </summary>
	private float[] volumes = {
		1.0f, 1.0f, 1.0f, 1.0f, 1.0f,
		1.0f, 1.0f, 1.0f, 1.0f, 1.0f,
		1.0f, 1.0f, 1.0f, 1.0f, 1.0f,
		1.0f, 1.0f, 1.0f, 1.0f, 1.0f
	};
	private float[] volumesWhileJingle = {
		0.6f, 0.6f, 0.6f, 0.6f, 0.6f,
		0.6f, 0.6f, 0.6f, 0.6f, 0.6f,
		0.6f, 0.6f, 0.6f, 0.6f, 0.6f,
		0.6f, 0.6f, 0.6f, 0.6f, 0.6f
	};

	
	public Dropdown sceneDown;

	/// <summary>
	/// StopLoopAudio looks sources up here by effect id, and ResetLoopAudioDic stops them and
	/// empties the dictionary.
	/// </summary>
	public Dictionary<SEId, AudioSource> LoopAudioDic = new Dictionary<SEId, AudioSource>();

	/// <summary>
	/// The numeric values run from 0 to 45 without gaps while the name suffixes skip some numbers,
	/// so from SE45 on the value no longer matches the suffix minus one.
	/// </summary>
	public enum SEId{
		None = -1,
		SE01 = 0,
		SE02 = 1,
		SE03 = 2,
		SE04 = 3,
		SE05 = 4,
		SE06 = 5,
		SE07 = 6,
		SE08 = 7,
		SE09 = 8,
		SE10 = 9,
		SE11 = 10,
		SE12 = 11,
		SE13 = 12,
		SE14 = 13,
		SE15 = 14,
		SE16 = 15,
		SE17 = 16,
		SE18 = 17,
		SE19 = 18,
		SE20 = 19,
		SE21 = 20,
		SE22 = 21,
		SE23 = 22,
		SE24 = 23,
		SE25 = 24,
		SE26 = 25,
		SE27 = 26,
		SE28 = 27,
		SE29 = 28,
		SE30 = 29,
		SE31 = 30,
		SE32 = 31,
		SE33 = 32,
		SE34 = 33,
		SE35 = 34,
		SE36 = 35,
		SE37 = 36,
		SE38 = 37,
		SE39 = 38,
		SE40 = 39,
		SE45 = 40,
		SE46 = 41,
		SE48 = 42,
		SE49 = 43,
		SE50 = 44,
		SE56 = 45,
	}

	void Awake()
	{
		ThisInstance = this;
	}

	// Use this for initialization
	public void Start ()
	{

		// Each group is given a count before its first use; group 1 gets the largest, 16, and it
		// is the group that holds most of the effects in the switch below.
		Groups[0].Init(1);
		Groups[1].Init(16);
		Groups[2].Init(2);
		Groups[3].Init(1);
	
	}
	
	// Update is called once per frame
	public void Update ()
	{
		// Sum of PlayingSeCount over all groups, read after each group's own Update has refreshed
		// it.
		int playingSeCount = 0;

		for (int i = 0; i < Groups.Length; i++)
		{
			this.Groups[i].Update();
			playingSeCount += Groups[i].PlayingSeCount;
		}

		if(playingSeCount >= 1 && !this.isJinglePlay)
		{
			if(playingSeCount >= 1)
		    {
				for(var i=0;i<Groups.Length;i++)
				{
					// Volume drops 0.05 per extra effect on top of the table value: with 3 effects
					// playing this is volumes[2] - 0.05 * 2 = 1.0 - 0.1 = 0.9.
					Groups[i].SetVolume(volumes[playingSeCount - 1] - 0.05f * (playingSeCount-1));
				}
			}
			else if(playingSeCount >= 1)
		    {
				for(var i=0;i<Groups.Length;i++)
				{
                    Groups[i].SetVolume(volumesWhileJingle[playingSeCount - 1]);
				}
			}
		}
		
	}
	
	public void ChangeScene()
	{
		// Dropdown indexes are 0-based and scene names 1-based: entry 0 loads "scene1".
		int no = sceneDown.value + 1;
		Application.LoadLevel("scene" + no.ToString());	
	}
	
	public void PlayWav(string str)
	{
		// Characters 0-1 are the group and 3-5 the slot, and the character at index 2 is skipped:
		// "01_005" gives group 1, slot 5.
		int groupNo = int.Parse(str.Substring(0, 2));
		int seNo    = int.Parse(str.Substring(3, 3));
		this.PlayWav(groupNo, seNo);
	}
	
	public void PlayWav(int groupNo, int seNo)
	{
		// Explicit group/slot requests carry no SEId and never loop.
		this.Groups[groupNo].PlayWav(seNo, SEId.None, false);
	}
	
	public void PlayWav(SEId id)
	{
		// Shorthand for a one-shot play.
		PlayWav(id, false);
	}
	
	
	public void PlayWav(SEId id, bool isLoop)
	{
		int groupId = 0;
		int seId    = 0;
		
		
//		共通_メニューで押すボタンを押した（※ただし、特定のボタン（5種類ぐらい）は別の音を用意している。例えばゲームをプレイできるようになったときのボタンには印象的な別の効果音を付けるという作りです。）
//		共通_1つ前の画面に戻る
//		共通_エラー音
//		共通_履歴などを見る際のタブを切り替えた際
//		共通_その他の音
//		共通_ページを下にスクロールし続けて最下部まで来た時
		/*
		これは受け取った値を適切なグループID、再生させる効果音のIDに変換しているだけです。
		*/
		switch(id) {
			case SEId.SE01: groupId = 0; seId = 0;  break;
			case SEId.SE02: groupId = 0; seId = 1;  break;
			case SEId.SE03: groupId = 0; seId = 2;  break;
			case SEId.SE04: groupId = 0; seId = 3;  break;
			case SEId.SE05: groupId = 0; seId = 4;  break;
			case SEId.SE06: groupId = 0; seId = 5;  break;
			case SEId.SE07: groupId = 0; seId = 6;  break;
			case SEId.SE08: groupId = 0; seId = 7;  break;
				
			case SEId.SE45: groupId = 0; seId = 8;  break;
			case SEId.SE46: groupId = 0; seId = 9;  break;
			
//フィールドのそのエリアのストーリー最終話クリア
//ボス撃破
//ボスの第２形態に移行する
//必殺技発動イベント
//宝箱を開ける
//報酬一覧で報酬を受け取る
			case SEId.SE13: groupId = 1; seId = 0;  break;
			case SEId.SE14: groupId = 1; seId = 1;  break;
			case SEId.SE15: groupId = 1; seId = 2;  break;
			case SEId.SE28: groupId = 1; seId = 3;  break;
			case SEId.SE29: groupId = 1; seId = 4;  break;
			case SEId.SE30: groupId = 1; seId = 5;  break;


//プレイヤーのキャラがだんだん動けなくなってきた状態(SE未設定)
//OP本編から選択画面にフワッとなる場合
//フワッとこう少し大きくなる演出＆光の演出
//フィールドで人に話しかけてイベント
//街で人に話しかけてイベント
//クリアランクの表示
//エリア７のストーリーの最終話以外をクリアした
//ストーリー１８話をクリアして、最終話を解放されたら）
//エリア最後（？）のストーリー最終話クリア

			case SEId.SE09: groupId = 1; seId = 6;  break;
			case SEId.SE10: groupId = 1; seId = 7;  break;
			case SEId.SE11: groupId = 1; seId = 8;  break;
			case SEId.SE21: groupId = 1; seId = 9;  break;
			case SEId.SE22: groupId = 1; seId = 10;  break;

//メニューアイテムを画面左端に移動させる時の効果音
//ボスが倒され、宝箱がパカッとなるとき
//ボスが回転しながら第２形態になるとき
//カウントダウン途中
//カウントダウン終わり
//フィールドに選んだキャラが登場し少し前に出る演出
//フィールド画面から出てくる
//街でキャラが歩いている演出
//ベースフレーム回転
//メニューも回転しながらフワッとでてくる

			case SEId.SE16: groupId = 1; seId = 11;  break;
			case SEId.SE17: groupId = 1; seId = 12;	  break;
			case SEId.SE18: groupId = 1; seId = 13;	  break;
			case SEId.SE19: groupId = 1; seId = 14;	  break;
			case SEId.SE20: groupId = 1; seId = 15;	  break;

//アシストキャラがタイミングに合わせて飛び出してくるとき
//キャラが回転して出てくるところなど

			case SEId.SE23: groupId = 1; seId = 16;	 break;
			case SEId.SE24: groupId = 1; seId = 17;	 break;

			case SEId.SE25: groupId = 1; seId = 18;	 break;
			case SEId.SE26: groupId = 1; seId = 19;	 break;
			case SEId.SE27: groupId = 1; seId = 20;	 break;


//選んだキャラが回転しながら浮く演出
//そのあと、さっきの出てくる音と同じ音も一緒に鳴しています


			case SEId.SE34: groupId = 1; seId = 21;	 break;
			case SEId.SE35: groupId = 1; seId = 22;	 break;
			case SEId.SE36: groupId = 1; seId = 23;	 break;
			case SEId.SE37: groupId = 1; seId = 24;	 break;

				
			case  SEId.SE38: groupId = 1; seId = 25;	 break;
			case  SEId.SE39: groupId = 1; seId = 26;	 break;
			case SEId.SE40: groupId = 1; seId = 27;	 break;

			case SEId.SE50: groupId = 1; seId = 28;	 break;//ストーリー１１話で右上のメニューが出てきたタイミングなど

				
			case SEId.SE56: groupId = 1; seId = 29;	 break;//会話ページめくる演出

			
			case SEId.SE12: groupId = 2; seId = 0;  break;//徴収BGM
			case SEId.SE48: groupId = 2; seId = 1;  break;//タイトルメニューBGM
			case SEId.SE49: groupId = 2; seId = 2;  break;//タイトルロゴBGM

			case SEId.SE31: groupId = 3; seId = 0;  break;//勝利BGM
			case SEId.SE32: groupId = 3; seId = 1;  break; // 敗北BGM
			case SEId.SE33: groupId = 3; seId = 2;  break;// テストBGM
			// Every named effect has a case above, so only SEId.None reaches here and plays group
			// 0, slot 0.
			default:	    groupId = 0; seId = 0;  break;
		}
		// The original id and loop flag go with the request, so the group receives the SEId as
		// well as the slot.
		this.Groups[groupId].PlayWav(seId, id, isLoop);
	}

	public void StopLoopAudio(SEId seId)
	{
		// Unknown ids are ignored, and a stopped source stays in the dictionary until
		// ResetLoopAudioDic.
		if (LoopAudioDic.ContainsKey(seId))
		{
            LoopAudioDic[seId].Stop();
        }
    }

    public void ResetLoopAudioDic()
    {
        foreach (SEId seid in LoopAudioDic.Keys)
        {
            // Entries whose source has been destroyed are skipped rather than stopped.
            if (LoopAudioDic[seid] == null)
                continue;

            LoopAudioDic[seid].Stop();
        }
        // Cleared only after the loop, because changing a Dictionary while enumerating its keys
        // throws.
        LoopAudioDic.Clear();
    }

    public static void SetConfigSeVolume(float vol)
	{
		// Clamped to 0..1 before saving: 1.5 is stored as 1.0, and -0.2 as 0.0.
		if(vol<0.0f)vol = 0.0f;
		else if(vol>1.0f)vol = 1.0f;

		// Only persisted here; no group volume is changed by this call.
		PlayerPrefs.SetFloat(BCPPKeys.SEVolume,vol);
	}
	
	public static void SetConfigBgmVolume(float vol)
	{
		if(vol<0.0f)vol = 0.0f;
		else if(vol>1.0f)vol = 1.0f;

		PlayerPrefs.SetFloat(BCPPKeys.BGMVolume,vol);
    }
}
