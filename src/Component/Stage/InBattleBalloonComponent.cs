using UnityEngine;

/// <summary>
/// バトル中のキャラのひとことセリフの吹き出し (InBattleMiniSerifProcess が Say で出す).
/// 一定フレーム出して消える. ポーズ中は時間が進まない.
/// </summary>
public class InBattleBalloonComponent : LocalMono
{
	/// <summary>吹き出し (出している間だけアクティブ)</summary>
	public GameObject Balloon;

	public TextMesh SerifText;

	/// <summary>ひとつのセリフを出しておくフレーム数</summary>
	public int DisplayFrames = 150;

	int remainFrames;
	bool paused;

	public string CurrentSerif { get; private set; }

	public bool IsSaying
	{
		get { return remainFrames > 0; }
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		remainFrames = 0;
		paused = false;
		if (Balloon != null)
		{
			Balloon.SetActive(false);
		}
	}

	/// <summary>セリフを出す. 空のセリフ(その場面のセリフが無い)なら何もしない</summary>
	public void Say(string serif)
	{
		if (string.IsNullOrEmpty(serif))
		{
			return;
		}
		CurrentSerif = serif;
		if (SerifText != null)
		{
			SerifText.text = serif;
		}
		if (Balloon != null)
		{
			Balloon.SetActive(true);
		}
		remainFrames = DisplayFrames;
	}

	public void SetPause(bool b)
	{
		paused = b;
	}

	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();
		if (paused || remainFrames <= 0)
		{
			return;
		}
		remainFrames--;
		if (remainFrames == 0 && Balloon != null)
		{
			Balloon.SetActive(false);
		}
	}
}
