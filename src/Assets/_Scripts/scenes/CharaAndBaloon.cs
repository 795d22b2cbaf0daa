/*
 * Shows a character portrait and a speech balloon for dialogue, plus a skip button that opens a
 * confirmation window. SetEntry opens the portrait and balloon with forward animations the first
 * time, and after that it only swaps the text. CloseActor plays them in reverse and returns to the
 * hidden state, and lState is what tells the two cases apart. MouseProc sends input to the
 * confirmation window whenever showConfirm is set, and the FadeOn, FadeOff and OnSkipButonTapped
 * actions let the owning scene react to the skip flow. FadeInCineScreen and FadeOutCineScreen form
 * a pair tracked by IsCineMode.
 */
using System;
using UnityEngine;


//!
//!	@brief キャラと吹き出しを使用するための共通クラス.
//!

public class CharaAndBaloon : LocalMono
{
	/// <summary>
	/// These start as empty delegates, so they can be invoked without a null check when nothing has
	/// subscribed.
	/// </summary>
	public System.Action OnSkipButonTapped = delegate { };
	public System.Action FadeOn = delegate { };
	public System.Action FadeOff = delegate { };

	//!
	//!	@brief メインキャラ.
	//!

	public SsSprite MainChara;

	//!
	//!	@brief 吹き出し.
	//!

	public SsSprite Baloon;

	//!
	//!	@brief 吹き出しのアイコン.
	//!

	public SsSprite BaloonIcon;

	//!
	//!	@brief スキップボタン.
	//!

	public SsSprite SkipButton;

	/// <summary>
	/// Sub-part names of SkipButton that blink together when it is tapped.
	/// </summary>
	private string[] skipButtonParts = { "part 1", "part 1 (2)", "part 2", "icon", "text" };

	//!
	//!	@brief 汎用.
	//!

	public SsSprite CineScreenEffect;

	//!
	//!	@brief インアニメ.
	//!

	public SsAnimation InAnime;

	//!
	//!	@brief アウトアニメ.
	//!

	public SsAnimation OutAnime;

	//!
	//!	@brief 吹き出しのメインテキスト.

	public TextMesh MainText;

	//!
	//!	@brief 吹き出しの名前テキスト.
	//!

	public TextMesh NameText;

	//!
	//!	@brief 起動時に非アクティブにするか.
	//!

	public bool IsSleepOnAwake;

	//
	//	状態.
	//

	enum LocalState
	{
		None,
		Hide,
		Show,
	}

	//!
	//!	@brief アニメーション連鎖以外で再生中か否か.
	//!

	[NonSerialized]
	public bool IsCineMode;

	private bool showConfirm;

	public Window01Component ConfirmWindow;

	public bool IsShowingConfirm()
	{
		return showConfirm;
	}

	/// <summary>
	/// Returns true when the tap was consumed. While the confirmation is showing, every tap goes to
	/// the window. Otherwise a hit on the skip button is reported as consumed at once, and the
	/// confirmation opens only after the blink finishes.
	/// </summary>
	public bool MouseProc(Vector3 pos)
	{
		if (showConfirm) {
			return ConfirmWindow.MouseProc(pos);
		}

		if (SkipButton.CheckPointForInput(pos)) {
			LssProc.BlinkSpritesForUI(SkipButton, this, skipButtonParts, () => {
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				showConfirm = true;
				
				FadeOn();
				
				// The handlers are reassigned each time the window opens, so the latest ones
				// replace earlier ones. Submitting forwards to OnSkipButonTapped, and cancelling
				// calls FadeOff and clears showConfirm.
				ConfirmWindow.OnSubmitted = () => { OnSkipButonTapped(); };
				ConfirmWindow.OnCanceled = () => { cancelProcess(); };
				ConfirmWindow.SetActiveAndStart("会話シーンをスキップしますか？", () => { });
			});
			return true;
		}

		return false;
	}

	public void BackKeyProcess()
	{
		cancelProcess();
	}

	private void cancelProcess()
	{
		FadeOff();
		showConfirm = false;
	}
	
	// 主要箇所以外ではpublicにしない。
	//
	LocalState lState;

	protected override void OnAwake()
	{
		base.OnAwake();

		lState = LocalState.Hide;
		IsCineMode = false;
		showConfirm = false;
	}

	public void SetEntry(SkitEntry skitEntry, Texture t, System.Action onCompleted)
	{
		// In the hidden state a null texture returns without changing state and without calling
		// onCompleted. Otherwise the text is filled in only when the balloon's forward animation
		// ends, and onCompleted runs from there.
		if (lState == LocalState.Hide) {
			if (t == null) {
				return;
			}

			MainChara.SetTextureToAllMaterial(t);

			MainChara.PlayDirection = SsAnimePlayDirection.Forward;
			Baloon.PlayDirection = SsAnimePlayDirection.Forward;

			LssProc.PlayOnce(MainChara, () => { });
			LssProc.PlayOnce(Baloon, () => {
				MainText.text = skitEntry.Serif;
				NameText.text = skitEntry.SerifName;
				SetBaloonIconVisible(true);
				
				onCompleted();
			});
			SkipButton.SetPictAreaTemporary("icon", 115, 0);
			lState = LocalState.Show;
		}
		else if (lState == LocalState.Show) {
			// When the actor is already shown, only the text is replaced and completion is
			// immediate, with no animation replayed.
			NameText.text = skitEntry.SerifName;
			MainText.text = skitEntry.Serif;
			onCompleted();
		}
	}

	public void CloseActor(System.Action onFinished)
	{
		// The state becomes Hide at once, so a SetEntry call during the closing animation starts a
		// fresh opening.
		lState = LocalState.Hide;

		MainChara.PlayDirection = SsAnimePlayDirection.Reverse;
		Baloon.PlayDirection = SsAnimePlayDirection.Reverse;

		MainChara.PlayCount = 1;
		Baloon.PlayCount = 1;
		SetBaloonIconVisible(false);

		// Only the balloon's end is awaited; the portrait plays its reverse animation without a
		// callback.
		Baloon.AnimationFinished = (sss) => {
			onFinished();
		};

		MainChara.Play();
		Baloon.Play();

		MainText.text = string.Empty;
		NameText.text = string.Empty;
	}

	protected override void OnStart()
	{
		base.OnStart();

		CommonButtonText01Functions.SetSurfaceSkip(SkipButton);

		SkipButton.gameObject.SetActive(false);
		BaloonIcon.gameObject.SetActive(false);
		CineScreenEffect.gameObject.SetActive(false);
		ConfirmWindow.SetGameObjectActive(false);

		// This runs after the child objects were hidden, and it deactivates the whole object until
		// something enables it again.
		if (IsSleepOnAwake) {
			gameObject.SetActive(false);
		}
	}

	public void Init()
	{
		showConfirm = false;
	}

	public void FadeInCineScreen(System.Action screenEntered)
	{
		IsCineMode = true;

		CineScreenEffect.gameObject.SetActive(true);

		CineScreenEffect.AnimFrame = 0.0f;

		CineScreenEffect.PlayDirection = SsAnimePlayDirection.Forward;
		CineScreenEffect.AnimationFinished = (SsSprite sss) => {
			screenEntered();
		};

		CineScreenEffect.Play();
	}

	public void FadeOutCineScreen(System.Action screenExited)
	{
		// Without an earlier FadeInCineScreen, the callback runs immediately and synchronously, so
		// callers can always use this to leave cine mode.
		if (!IsCineMode) {
			screenExited();
			return;
		}

		IsCineMode = false;

		CineScreenEffect.gameObject.SetActive(true);

		// Starting at the end frame and playing backwards runs the FadeInCineScreen effect in
		// reverse.
		CineScreenEffect.AnimFrame = CineScreenEffect.EndFrame;

		CineScreenEffect.PlayDirection = SsAnimePlayDirection.Reverse;
		CineScreenEffect.AnimationFinished = (SsSprite sss) => {
			screenExited();
		};

		CineScreenEffect.Play();
	}

	public void SetAllVisible(bool b)
	{
		SkipButton.gameObject.SetActive(b);
		BaloonIcon.gameObject.SetActive(b);
		CineScreenEffect.gameObject.SetActive(b);
	}

	public void SetSkipButtonsVisible(bool b)
	{
		SkipButton.gameObject.SetActive(b);
	}

	public void SetBaloonIconVisible(bool visible)
	{
		BaloonIcon.gameObject.SetActive(visible);
	}

	//!
	//!	@brief キャラ立ち絵のテクスチャを設定する.
	//!
	//!	@param[in]	texture	キャラテクスチャ.
	//!
	public void SetStandingCharaTexture(Texture texture)
	{
		MainChara.SetTextureToAllMaterial(texture);
	}

	public void SetBaloonText(string name, string serif)
	{
		MainText.text = serif;
		NameText.text = name;
	}
	
}
