/*
 * Plays a skit scenario one line per tap through a single character-and-balloon actor.
 * SetupSkitForScene wires the actor, resets state, loads the scenario, and fades in. The fade-in
 * callback calls OnClicked, which shows the first line. Each later tap takes the next entry. When
 * the character image changes, the new asset bundle is ref-counted and loaded, and the previous
 * one is released after the actor switches. onProcess blocks further taps until the actor reports
 * completion. The end of the scenario and the skip button both close the actor, release the
 * current bundle, fade out, and raise OnScenePlayFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

public class SkitPlayer : FrameAction {
	/// <summary>
	/// For resource management
	/// </summary>
	public ReferenceCounter counter;

	// For character1
	CharaAndBaloon _actor1;
	/// <summary>
	/// For character1 
	/// </summary>
	public CharaAndBaloon Actor1 {
		get {
			return _actor1;
		}
		set {
			// Blanks the old actor's skip and FadeOn handlers, so a replaced actor no longer
			// drives this player.
			if (value != _actor1 && _actor1 != null) {
				_actor1.OnSkipButonTapped = () => { };
				_actor1.FadeOn = () => { };
			}
			_actor1 = value;
			// Skip follows the same close, release and fade-out path as reaching the last line.
			_actor1.OnSkipButonTapped = () => {
				Actor1.SetSkipButtonsVisible(false);
				CloseActor1(() => {
					counter.DecrRef(currentDownload, () => { });
					Actor1.FadeOutCineScreen(() => {
						Actor1.SetAllVisible(false);
						OnScenePlayFinished();
					});
				});
			};
			_actor1.FadeOn = () => FadeOn();
			_actor1.FadeOff = () => FadeOff();
		}
	}

	/// <summary>
	/// parents for scene
	/// </summary>
	HSDLocalScene scene;
	public HSDLocalScene ParentScene {
		set {
			this.scene = value;
		}
	}

	#region SkitScenario
	public SkitScenarioPlayerEntry TheScenario = new SkitScenarioPlayerEntry();
	#endregion

	#region state
	public Action FadeOn = () => { };
	public Action FadeOff = () => { };

	private enum LocalState {
		None,
		InitWait,
		Waiting
	}
	/// <summary>
	/// InitWait makes the first loaded texture go straight to SetActor1. After that, changeProc
	/// closes the actor before setting the new entry.
	/// </summary>
	private LocalState lState = LocalState.InitWait;
	#endregion

	public SkitPlayer() {
		counter = new ReferenceCounter();
		prevDownload = string.Empty;
		currentDownload = string.Empty;
	}

	/// <summary>
	/// Handle stage and character graphic.
	/// </summary>
	public void SetupSkitForScene(HSDLocalScene scene, Camera c, 
			CharaAndBaloon CaBR, string skitId, Action OnInitSkit, Action OnSceneFinished) {
		ParentScene = scene;
		CameraForInput = c;
		CaBR.Init();
		this.Actor1 = CaBR;
		CaBR.SetGameObjectActive(true);
		OnInitSkit();
		// Reset runs before the scenario loads and replaces the counter, so references from an
		// earlier skit are dropped.
		Reset();

		TheScenario = SkitScenarioMaster.GetScenario(skitId);
		OnScenePlayFinished = () => {
			OnSceneFinished();
		};
		// The fade-in callback calls OnClicked, which shows the first entry without a tap.
		CineIn();
	}

	/// <summary>
	/// Detecting a touch.
	/// </summary>
	public void OnFrame() {
		// Any new press advances the skit through OnClicked.
		if (InputExt.InputAnyFirstDown()) {
			OnClicked(CameraForInput);
		}
	}
	public int Priority {
		get {
			return 1;
		}
	}

	public void CineIn() {
		Actor1.FadeInCineScreen(() => {
			OnClicked(CameraForInput);
		});
	}

	public void Reset() {
		lState = LocalState.InitWait;
		// A fresh counter drops all previous reference counts rather than decrementing them.
		counter = new ReferenceCounter();
		prevDownload = string.Empty;
		currentDownload = string.Empty;
	}

	/// <summary>
	/// Event that finished Story.
	/// </summary>
	public Action OnScenePlayFinished = () => { };

	private string prevDownload;
	private string currentDownload;

	bool onProcess = false;
	/// <summary>
	/// Do event when user touched.
	/// </summary>
	public void OnClicked(Camera checkLayer) {
		if (onProcess) {
			return;
		}

		// A press handled by the actor itself, or an open confirmation, consumes the tap without
		// advancing.
		if (InputExt.MouseProcessIfDown(checkLayer, Actor1.MouseProc)) {// Character touched.
			return;
		}
		if (Actor1.IsShowingConfirm()) {
			return;
		}
		// Set before any asynchronous work, and cleared only by the actor's completion callback or
		// the end-of-scenario fade-out.
		onProcess = true;

		SkitEntry nextEnt = TheScenario.NextEntry();
		if (nextEnt == null) {// Number of line is over.
			CloseActor1(() => {
				counter.DecrRef(currentDownload, () => { });
				Actor1.FadeOutCineScreen(() => {
					Actor1.SetAllVisible(false);
					OnScenePlayFinished();
					onProcess = false;
				});
			});
			return;
		}
		Actor1.SetSkipButtonsVisible(true);

		var nextDownload = CharaImages.GetStandingImageAssetBundlePath(
			nextEnt.CharaId
		);
		// Entries with the same character image reuse the loaded texture. SetActor1 gets null and
		// no bundle is touched.
		if (currentDownload != nextDownload) {
			prevDownload = currentDownload;
			currentDownload = nextDownload;
			counter.IncrRef(nextDownload, () => {
				scene.LoadAssetBundleAsTexture(
					nextDownload,
					t => {// A1 Success
						changeProc(nextEnt, t,
							() => {
								// Runs after the old actor closes, so the previous image's bundle
								// is released only once the new entry replaces it.
								counter.DecrRef(
									prevDownload,
									() => { }
								);
							},
							() => onProcess = false
						);

					},
					e => {// A1 failure
						// If you show this error, can't load image from AssetBundle.
						Actor1.FadeOutCineScreen(() => OnScenePlayFinished());
					});
			});
		} else {
			SetActor1(nextEnt, null, () => onProcess = false);
		}
	}

	/// <summary>
	/// Do non-waiting skit for debug.
	/// </summary>
	public void PlayScenarioAll(Dictionary<string, SkitScenarioMaster.SkitScenario> dictionary) {
		// The local variable shadows the field until it is assigned at the end. Entries follow the
		// dictionary's enumeration order.
		var TheScenario = new SkitScenarioPlayerEntry();
		TheScenario.Flow.Clear();
		foreach (KeyValuePair<string, SkitScenarioMaster.SkitScenario> item in dictionary) {
			TheScenario.AddEntry(item.Value);
		}
		this.TheScenario = TheScenario;
	}

	#region call template method
	void changeProc(SkitEntry ent, Texture t, Action onChanged, Action onCompleted) {
		switch (lState) {
		case LocalState.InitWait:
			SetActor1(ent, t, onCompleted);
			lState = LocalState.Waiting;
			break;
		case LocalState.Waiting:
			ChangeActor1(ent, t, onChanged, onCompleted);
			break;
		}
	}
	#endregion

	#region template method
	public void SetActor1(SkitEntry ent, Texture tex, Action onCompleted) {
		Actor1.SetEntry(ent, tex, onCompleted);
	}

	public void ChangeActor1(SkitEntry ent, Texture t, Action onClose, Action onCompleted) {
		Actor1.CloseActor(() => {
			onClose();
			Actor1.SetEntry(ent, t, onCompleted);
		});
	}

	public void CloseActor1(Action onClose) {
		Actor1.CloseActor(() => onClose());
	}
	#endregion

	/// <summary>
	/// Camera for input(tap/etc).
	/// </summary>
	public Camera CameraForInput;
}

public class SkitEntry {
	public string CharaId;
	public string CharaType;
	public string Serif;
	public string SerifName;
}
