using System;
using System.Linq;

using UnityEngine;

/// <summary>
/// IsLocked turns focus, start, ready and release calls into no-ops. DisplayInput and SetUIIcons
/// still run.
/// </summary>
public class SpecialAttackUI : LocalMono {
	/*
	 * 理想図
	 戦略指揮書
	 +UIButton-anim
		+UIButtonEffect-effectani☆obj
			UIButtonAtkHitEffect-atkhitani☆obj
		UIButtonIcon-iconimg,iconani☆
	 */

	/// <summary>
	/// SA buttons.
	/// </summary>
	public SAButtonEntries[] ButtonEntries;

	/// <summary>
	/// UI
	/// </summary>
	public SsSprite PanelBase;

	/// <summary>
	/// UI animation of buttons
	/// </summary>
	public SsAnimation ButtonIconIn;
	public SsAnimation ButtonIconStandBy;
	public SsAnimation ButtonIconStandByFocus;
	public SsAnimation FrameButtonIconStandByFocus;
	
	public SsAnimation ButtonIconEffectIn;
	public SsAnimation FrameButtonIconEffectIn;

	public SsAnimation ButtonIconEffectOutFromReady;
	public SsAnimation ButtonIconEffectOutFromNotReady;
	public SsAnimation FrameButtonIconEffectOut;

	public InBattleSkillNameComponent SkillName;

	[NonSerialized]
	public bool IsLocked = false;

	protected override void OnAwake() {
		base.OnAwake();

		// ButtonId equals the array index, which SetReady and SetUIIcons rely on to match their
		// arrays.
		for (int i = 0; i < ButtonEntries.Length; ++i) {
			ButtonEntries[i].Init(this, i);
		}
		this.IsLocked = false;
	}

	protected override void OnStart() {
		base.OnStart();
		// y = -orthographicSize is the bottom edge of the main camera's view when that camera sits
		// at y 0.
		this.SetLocalPosition(0f, -Camera.main.orthographicSize);
	}

	/// <summary>
	/// Focusの判定をして結果を反映してフォーカスした位置を返す
	/// Sets the focus and returns number of SA button.
	/// </summary>
	/// <returns>number of SA button. If return -1, not focused any SA button.</returns>
	/// <param name="pos">Position of touched.</param>
	public int SetFocusCheck(Vector2 pos) {
		if (this.IsLocked) {
			return -1;
		}
		int ret = -1;
		// Every button is checked so each one updates its own focus transition. If several report
		// focus, the last one's id is returned.
		ButtonEntries.ForEach(delegate(SAButtonEntries b) {
			if (b.SetFocusCheck(pos)) {
				ret = b.ButtonId;
			}
		});
		return ret;
	}

	/// <summary>
	/// Displays in input button.
	/// </summary>
	public void DisplayInput() {
		ButtonEntries.ForEach(delegate(SAButtonEntries b) {
			b.DisplayInput();
		});
	}

	/// <summary>
	/// Show Button and Panel.
	/// </summary>
	public void StartInput() {
		if (this.IsLocked) {
			return;
		}
		LssProc.PlayOnceForward(this.PanelBase);
		ButtonEntries.ForEach(delegate(SAButtonEntries b) {
			b.StartInput();
		});
	}

	/// <summary>
	/// Sets ready button.
	/// </summary>
	public void SetAllReady() {
		if (this.IsLocked) {
			return;
		}
		foreach (SAButtonEntries b in this.ButtonEntries) {
			b.SetReady();
		}
	}

	/// <summary>
	/// Sets ready button.
	/// </summary>
	/// <param name="flags">Flags of ready or not.</param>
	public void SetReady(SpecialActionMotions[] flags) {
		if (this.IsLocked) {
			return;
		}
		for (int i = 0; i < ButtonEntries.Length; ++i) {
			// When there are fewer flags than buttons, the extra buttons are left alone. Buttons
			// are only set ready here, never cleared.
			if (!(flags.Length > i)) {
				continue;
			}

			if (flags[i].SetReady) {
				ButtonEntries[i].SetReady();
			}
		}
	}

	/// <summary>
	/// End input and hide UI.
	/// </summary>
	public void ReleaseInput() {
		if (this.IsLocked) {
			return;
		}
		LssProc.PlayOnceReverse(this.PanelBase);
		ButtonEntries.ForEach(delegate(SAButtonEntries b) {
			b.ReleaseInput();
		});
	}

	/// <summary>
	/// Sets UI icons buttons.
	/// </summary>
	/// <param name="sAMotions">Class including icon texture.</param>
	public void SetUIIcons(SpecialActionMotions[] sAMotions) {
		for (int i = 0; i < ButtonEntries.Length; ++i) {
			// Buttons beyond the given motions are hidden. Once inactive, they never report focus.
			if (sAMotions.Length <= i) {
				ButtonEntries[i].SetAllDisable();
			} else {
				ButtonEntries[i].SetIcon(sAMotions[i].IconImage, AwakeSkillMaster.GetSAName(sAMotions[i].SAId));
			}
		}
	}
}

[System.Serializable]
public class SAButtonEntries {
	public SsSprite UIButton;
	public SsSprite UIButtonEffect;
	public SsSprite UIButtonFrame;
	public SsSprite UIButtonFrameEffect;
	public bool IsReady = false;
	public bool IsFocused = false;
	/// <summary>
	/// prevFocused and currentFocused drive the focus-in and focus-out transitions, while IsFocused
	/// only reports the state.
	/// </summary>
	bool prevFocused = false;
	bool currentFocused = false;
	Texture2D iconImage;

	SpecialAttackUI parent;
	public int ButtonId;

	public string SADisplayName {
		get;
		set;
	}

	/// <summary>
	/// Init the specified p and no.
	/// </summary>
	/// <param name="p">Parent object.</param>
	/// <param name="no">Number of this button.</param>
	public void Init(SpecialAttackUI p, int no) {
		this.parent = p;
		this.ButtonId = no;
		this.IsReady = false;
		this.IsFocused = false;
		prevFocused = false;
		currentFocused = false;
	}

	/// <summary>
	/// Sets the icon.
	/// </summary>
	/// <param name="ii">Icon texture.</param>
	public void SetIcon(Texture2D ii, string SAName) {
		this.iconImage = ii;
		this.SADisplayName = SAName;
	}

	/// <summary>
	/// Focus判定
	/// </summary>
	/// <returns><c>true</c>, if focus check was set, <c>false</c> otherwise.</returns>
	/// <param name="pos">Position.</param>
	public bool SetFocusCheck(Vector2 pos) {
		// An inactive button returns false and keeps its last focus tracking.
		if (!this.UIButton.gameObject.activeInHierarchy) {
			return false;
		}
		
		prevFocused = currentFocused;
		// A hit on the sprite is not enough: the touch must also be within 105 of the button
		// centre on x. With the button at x 300, a touch at x 410 does not focus.
		currentFocused = this.UIButton.CheckPointForInput(pos) && Mathf.Abs(this.UIButton.transform.position.x - pos.x) < 105f;
		// Animations start only on a transition, so holding a touch does not restart them.
		if (!prevFocused && currentFocused) {
			SetFocusIn();
		} else if (prevFocused && !currentFocused) {
			SetFocusOut();
		}
		return currentFocused;
	}

	/// <summary>
	/// Displays in input.
	/// </summary>
	public void DisplayInput() {
		LssProc.PlayOnce(this.UIButton, this.parent.ButtonIconEffectOutFromNotReady, this.iconImage, () => { });
	}

	/// <summary>
	/// Starts input animation.
	/// </summary>
	public void StartInput() {
		LssProc.PlayOnce(this.UIButton, this.parent.ButtonIconIn, this.iconImage, () => { });
		this.IsReady = false;
		this.IsFocused = false;
	}

	/// <summary>
	/// Sets the focus. animation
	/// </summary>
	public void SetFocusIn() {
		// The animation needs IsReady, but IsFocused is set either way.
		if (this.IsReady) {
			LssProc.PlayLoop(this.UIButton, this.parent.ButtonIconStandByFocus, this.iconImage);
			LssProc.SetGameObjectActive(this.UIButtonFrame, true);
			LssProc.PlayLoop(this.UIButtonFrame, this.parent.FrameButtonIconStandByFocus);
			LssProc.PlayOnce(this.UIButtonEffect, this.parent.ButtonIconEffectIn, this.iconImage, () => {
				this.UIButtonEffect.Animation = null;
			});
			LssProc.PlayOnce(this.UIButtonFrameEffect, this.parent.FrameButtonIconEffectIn, () => {
				this.UIButtonFrameEffect.Animation = null;
			});
		}
		this.IsFocused = true;
	}

	/// <summary>
	/// Focus out animation.
	/// </summary>
	public void SetFocusOut() {
		if (this.IsReady) {
			LssProc.PlayFinalFrameOnce(this.UIButton, this.parent.ButtonIconStandBy, this.iconImage);
			this.UIButtonFrame.Animation = null;
		}
		this.IsFocused = false;
	}

	/// <summary>
	/// Sets the animation from Ready., and set IsReady flag.
	/// </summary>
	public void SetReady() {
		// currentFocused is used, so a button that becomes ready while still under the touch shows
		// focus at once.
		if (this.currentFocused) {
			LssProc.PlayLoop(this.UIButton, this.parent.ButtonIconStandByFocus, this.iconImage);
			LssProc.PlayLoop(this.UIButtonFrame, this.parent.FrameButtonIconStandByFocus);
			LssProc.PlayOnce(this.UIButtonEffect, this.parent.ButtonIconEffectIn, this.iconImage, () => {
				this.UIButtonEffect.Animation = null;
			});
			LssProc.PlayOnce(this.UIButtonFrameEffect, this.parent.FrameButtonIconEffectIn, () => {
				this.UIButtonFrameEffect.Animation = null;
			});
		} else {
			LssProc.PlayOnce(this.UIButton, this.parent.ButtonIconStandBy, this.iconImage, () => { });
		}
		this.IsReady = true;
	}

	/// <summary>
	/// End input animation.
	/// </summary>
	public void ReleaseInput() {
		// Clearing the focus tracking makes the next touch count as a fresh focus-in.
		this.UIButtonEffect.Animation = null;
		this.UIButtonFrameEffect.Animation = null;
		this.prevFocused = false;
		this.currentFocused = false;
		this.IsReady = false;
		LssProc.PlayOnce(this.UIButton, this.parent.ButtonIconEffectOutFromNotReady, this.iconImage, () => {});
		this.UIButtonFrame.Animation = null;
	}

	public void SetAllDisable() {
		LssProc.SetGameObjectActive(this.UIButton, false);
		LssProc.SetGameObjectActive(this.UIButtonEffect, false);
		LssProc.SetGameObjectActive(this.UIButtonFrame, false);
		LssProc.SetGameObjectActive(this.UIButtonFrameEffect, false);
	}
}
