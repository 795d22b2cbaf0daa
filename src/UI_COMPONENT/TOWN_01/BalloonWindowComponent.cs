/*
 * Drives a speech balloon that pages through lines of text: OpenDialog plays the window animation
 * forward and shows page 0 when it ends, OnClick moves to the next page, and after the last page
 * CloseDialog plays the animation in reverse and raises OnBalloonClosed. BaloonData holds the
 * pages.
 */
using System;

public class BalloonWindowComponent : LocalMono {
	public SsSprite MainWindowSprite;
	public SsSprite WaitIcon;
	public UnityEngine.TextMesh TextField;

	/// <summary>
	/// Callers replace this before each opening, since one handler serves every close.
	/// </summary>
	public System.Action OnBalloonClosed = () => { };

	private BaloonData currentData;
	private int currentPage;

	protected override void
	 OnStart() {
		base.OnStart();

		LssProc.SetGameObjectsActive(false, MainWindowSprite, WaitIcon);
		Ext.SetGameObjectActive(TextField, false);
	}

	public void OpenDialog(BaloonData db, System.Action onOpened) {



		currentData = db;
		currentPage = 0;

		LssProc.SetGameObjectActive(MainWindowSprite, true);
		// Text and the wait icon appear only after the opening animation ends; CloseDialog
		// overwrites this handler with its own.
		MainWindowSprite.AnimationFinished = (sss) => {
			TextField.text = currentData.lines[currentPage];
			Ext.SetGameObjectActive(TextField, true);
			LssProc.SetGameObjectActive(WaitIcon, true);
			onOpened();

		};

		LssProc.PlayForward(MainWindowSprite);
	}

	public void CloseDialog() {
		Ext.SetGameObjectActive(TextField, false);
		LssProc.SetGameObjectActive(WaitIcon, false);
		LssProc.SetGameObjectActive(MainWindowSprite, true);
		MainWindowSprite.AnimationFinished = (sss) => {
			LssProc.ReleaseOnfinished(MainWindowSprite);
			LssProc.SetGameObjectActive(MainWindowSprite, true);
			OnBalloonClosed();
		};
		LssProc.PlayReverse(MainWindowSprite);
	}

	public void OnClick() {
		if (currentPage + 1 == currentData.lines.Length) {
			CloseDialog();
		}
		else {
			currentPage++;
			TextField.text = currentData.lines[currentPage];
		}
	}
}

public class BaloonData {
	public string[] lines;

	public BaloonData(params string[] ls) {
		lines = ls;
	}

	public BaloonData(SkitScenarioPlayerEntry source) {
		// One page per flow entry, taken from its Serif text.
		lines = source.Flow.Map(e => e.Serif);
	}

	static public BaloonData CreatePreMessage() {
		return new BaloonData(
	"加入前のメッセージ\nどーたらこーたら",
	"さらに2ページ目まで\nいけちゃう"
	);
	}

	static public BaloonData CreatePostMessage() {
		return new BaloonData(
	"加入後メッセージ\nうんちゃらかんちゃら",
	"2ページ目がどーたらこーたら\n改行改行"
	);
	}
}
