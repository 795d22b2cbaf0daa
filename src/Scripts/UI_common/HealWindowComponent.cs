using System;
using UnityEngine;

/// <summary>
/// HP回復の方法を選ぶウィンドウ (動画広告 / 回復薬 / 閉じる). 町・ダンジョン選択・ダンジョンの中継地点で使う.
/// ボタンを押すとウィンドウを閉じてから、選ばれた方のコールバックを呼ぶ.
/// </summary>
public class HealWindowComponent : LocalMono
{
	public Action OnCanceled = () => { };
	public Action OnMovieAd = () => { };
	public Action OnUsePotion = () => { };

	public SsSprite WindowSprite;
	public TextMesh WindowText;

	public string MovieButtonPart = "bt_movie";
	public string PotionButtonPart = "bt_potion";

	private enum LocalState
	{
		None,
		Opened,
	}
	private LocalState state = LocalState.None;

	private bool canPlayMovie;

	public void SetActiveAndStart(string text, Action onWindowOpened, bool canPlayMovie)
	{
		this.canPlayMovie = canPlayMovie;

		gameObject.SetActive(true);
		WindowSprite.gameObject.SetActive(true);

		LssProc.SetRendererEnable(WindowSprite, true);
		Ext.SetRendererEnable(WindowText, false);

		WindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
		WindowSprite.AnimFrame = WindowSprite.StartFrame;
		WindowSprite.PlayCount = 1;
		WindowSprite.AnimationFinished = (SsSprite sss) =>
		{
			WindowSprite.SetForceVisible(MovieButtonPart, this.canPlayMovie);
			WindowText.gameObject.SetActive(true);
			Ext.SetRendererEnable(WindowText, true);
			WindowText.text = text;
			onWindowOpened();
		};
		WindowSprite.Play();

		state = LocalState.Opened;
	}

	public bool MouseProc(Vector3 v)
	{
		if (state != LocalState.Opened)
		{
			return false;
		}

		if (WindowSprite.CheckPointForInput(v, "bt_close"))
		{
			closeProcess();
			return true;
		}

		if (canPlayMovie && WindowSprite.CheckPointForInput(v, MovieButtonPart))
		{
			choose(MovieButtonPart, () => OnMovieAd());
			return true;
		}

		if (WindowSprite.CheckPointForInput(v, PotionButtonPart))
		{
			choose(PotionButtonPart, () => OnUsePotion());
			return true;
		}

		return false;
	}

	public void BackKeyProcess()
	{
		closeProcess();
	}

	void closeProcess()
	{
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
		state = LocalState.None;
		WindowText.gameObject.SetActive(false);
		LssProc.BlinkSprite(WindowSprite, this, "bt_close_on", false, () =>
		{
			closeWindow(() => OnCanceled());
		});
	}

	void choose(string part, Action chosen)
	{
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
		state = LocalState.None;
		WindowText.gameObject.SetActive(false);
		LssProc.BlinkSprite(WindowSprite, this, part, false, () =>
		{
			closeWindow(chosen);
		});
	}

	void closeWindow(Action onClosed)
	{
		WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		WindowSprite.AnimFrame = WindowSprite.EndFrame;
		WindowSprite.PlayCount = 1;
		WindowSprite.AnimationFinished = (SsSprite s) =>
		{
			LssProc.ReleaseOnfinished(WindowSprite);
			gameObject.SetActive(false);
			WindowSprite.gameObject.SetActive(false);
			onClosed();
		};
		WindowSprite.Play();
	}
}
