/*
 * Shows a detail window for one passive skill. StartWindow fills the icon, name, effect and
 * learning-condition texts for SelectedPassiveSkill, then plays the MainWindow sprite animation
 * forward and reveals the three texts when it ends. CloseWindow hides the texts first, plays the
 * same animation in reverse from its end frame, and deactivates the window once it finishes. Each
 * caller's callback runs only after its animation completes.
 */
using System;
using UnityEngine;

public class PassiveSkillRootComponent : LocalMono
{
	private void SetIconInfo(int skillId)
	{
		string iconPath = PassiveSkillIcons.GetIconPath(skillId);
		this.MainWindow.SetNewTexture("icon_skl", Resources.Load<Texture2D>(iconPath));
		this.SkillNameText.text = AwakeSkillMaster.GetSkillEntry(skillId).AwakeSkillName;
		// Without an entry keyed 1, the effect and condition texts keep whatever they showed
		// before.
		if (!AwakeSkillMaster.GetSkillEntry(skillId).Entries.ContainsKey(1))
		{
			return;
		}
		string description = AwakeSkillMaster.GetSkillEntry(skillId).Entries[1].Description;
		string cond = AwakeSkillMaster.GetSkillEntry(skillId).Entries[1].Cond1;
		if (description != null)
		{
			this.KoukaText.text = description;
		}
		if (cond != null)
		{
			// The start index is the length of the C_LV_ prefix, so the level is read from the
			// characters after it.
			int num = cond.ParseSubString("C_LV_".Length);
			this.ShuutokuhouhouText.text = string.Format("キャラクターのLv{0}で習得", num);
		}
	}

	private void SetVisiblePassiveIcon(bool b)
	{
	}

	public void StartWindow(Action onWindowOpened)
	{
		// SelectedPassiveSkill defaults to -1, so it must be set before this call.
		this.SetIconInfo(this.SelectedPassiveSkill);
		this.SetVisiblePassiveIcon(true);
		this.openWindowCore(onWindowOpened);
	}

	private void openWindowCore(Action onWindowOpened)
	{
		this.MainWindow.SetGameObjectActive(true);
		this.MainWindow.PlayDirection = SsAnimePlayDirection.Forward;
		this.MainWindow.AnimFrame = 0f;
		this.MainWindow.PlayCount = 1;
		// Plain assignment replaces any earlier handler; texts appear first, then the caller's
		// callback runs, then the handler is released.
		this.MainWindow.AnimationFinished = new SsSprite.AnimationCallback(delegate(SsSprite sss)
		{
			this.SkillNameText.gameObject.SetActive(true);
			this.KoukaText.gameObject.SetActive(true);
			this.ShuutokuhouhouText.gameObject.SetActive(true);
			onWindowOpened();
			this.MainWindow.ReleaseOnfinished();
		});
		this.MainWindow.Play();
	}

	public void CloseWindow(Action onWindowClosed)
	{
		this.SkillNameText.gameObject.SetActive(false);
		this.KoukaText.gameObject.SetActive(false);
		this.ShuutokuhouhouText.gameObject.SetActive(false);
		this.MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
		// Reverse play starts from EndFrame so the close runs the open animation backwards in
		// full.
		this.MainWindow.AnimFrame = this.MainWindow.Animation.EndFrame;
		this.MainWindow.PlayCount = 1;
		this.MainWindow.AnimationFinished = new SsSprite.AnimationCallback(delegate(SsSprite sss)
		{
			this.MainWindow.SetGameObjectActive(false);
			onWindowClosed();
			this.MainWindow.ReleaseOnfinished();
		});
		this.MainWindow.Play();
	}

	public void SetWindowActive(bool b)
	{
		this.MainWindow.SetGameObjectActive(b);
		this.SkillNameText.gameObject.SetActive(b);
		this.KoukaText.gameObject.SetActive(b);
		this.ShuutokuhouhouText.gameObject.SetActive(b);
	}

	public void SetParentScene(HSDLocalScene s)
	{
		this.scene = s;
	}

	private const string CharaLevel = "C_LV_";

	public SsSprite MainWindow;

	public TextMesh SkillNameText;

	public TextMesh KoukaText;

	public TextMesh ShuutokuhouhouText;

	public HSDLocalScene scene;

	public int SelectedPassiveSkill = -1;
}
