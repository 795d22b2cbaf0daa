/*
 * Runs a result window that lists three quests with their reward texts, plus clear-check and
 * completion-mark animations for each quest. OnStart hides every check, mark and text. OpenWindow
 * plays the window sprite forward and shows the texts only after that animation ends. CloseWindow
 * hides the texts first, then plays the sprite in reverse and deactivates the window at the end.
 * InitResultData fills the texts, and PlayQuestCheck plays the check and then the mark for one
 * quest before calling back. MouseProc passes a hit on the sprite part to OnTurnButtonClicked.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class ResultQuestComponent : LocalMono
{
	public SsSprite ResultQuestSprite;

	public TextMesh QuestText01;

	public TextMesh QuestText02;

	public TextMesh QuestText03;

	public TextMesh QuestReward01;

	public TextMesh QuestReward02;

	public TextMesh QuestReward03;

	public SsSprite QuestClearCheck01;

	public SsSprite QuestClearCheck02;

	public SsSprite QuestClearCheck03;

	public SsSprite QuestCompleteMark01;

	public SsSprite QuestCompleteMark02;

	public SsSprite QuestCompleteMark03;

	/// <summary>
	/// Starts as an empty delegate, so MouseProc can invoke it even when no handler has been
	/// attached.
	/// </summary>
	public Action OnTurnButtonClicked = delegate ()
	{
	};

	/// <summary>
	/// Any number other than 1, 2 or 3 changes nothing. The same holds for
	/// SetQuestCompleteMarkVisivle.
	/// </summary>
	public void SetQuestClearCheckVisible(int no1to3, bool visible)
	{
		int num = no1to3;
		if (num != 1)
		{
			if (num != 2)
			{
				if (num == 3)
				{
					ResultQuestSprite.SetForceVisible("check03", visible);
				}
			}
			else
			{
				ResultQuestSprite.SetForceVisible("check02", visible);
			}
		}
		else
		{
			ResultQuestSprite.SetForceVisible("check01", visible);
		}
	}

	public void SetQuestCompleteMarkVisivle(int no1to3, bool visible)
	{
		int num = no1to3;
		if (num != 1)
		{
			if (num != 2)
			{
				if (num == 3)
				{
					ResultQuestSprite.SetForceVisible("quest_comp_03", visible);
				}
			}
			else
			{
				ResultQuestSprite.SetForceVisible("quest_comp_02", visible);
			}
		}
		else
		{
			ResultQuestSprite.SetForceVisible("quest_comp_01", visible);
		}
	}

	/// <summary>
	/// If quests has fewer than three entries, the quest texts are left unchanged. Rewards are
	/// checked on their own.
	/// </summary>
	public void InitResultData(string[] quests, string[] rewards, List<UniRx.Tuple<int, int>> beatCProgress)
	{
		if (quests.Length >= 3)
		{
			// Each quest string is used as a format, with Item1 and Item2 in slots {0} and {1}.
			// For example, "Beat {0}/{1}" with (2, 5) gives "Beat 2/5". If the format fails, or
			// beatCProgress is null or too short, the raw quest string is shown instead.
			try
			{
				QuestText01.text = string.Format(
					quests[0],
					beatCProgress[0].Item1,
					beatCProgress[0].Item2);
			}
			catch (Exception)
			{
				QuestText01.text = quests[0];
			}
			try
			{
				QuestText02.text = string.Format(
					quests[1],
					beatCProgress[1].Item1,
					beatCProgress[1].Item2);
			}
			catch (Exception)
			{
				QuestText02.text = quests[1];
			}
			try
			{
				QuestText03.text = string.Format(
					quests[2],
					beatCProgress[2].Item1,
					beatCProgress[2].Item2);
			}
			catch (Exception)
			{
				QuestText03.text = quests[2];
			}
		}
		if (rewards.Length >= 3)
		{
			QuestReward01.text = rewards[0];
			QuestReward02.text = rewards[1];
			QuestReward03.text = rewards[2];
		}
	}

	/// <summary>
	/// The check parts are hidden on all frames of the window sprite. The standalone check and mark
	/// sprites are deactivated, so nothing appears before PlayQuestCheck runs.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();
		ResultQuestSprite.SetHideFlagAllFrameTemporary("check01", true);
		ResultQuestSprite.SetHideFlagAllFrameTemporary("check02", true);
		ResultQuestSprite.SetHideFlagAllFrameTemporary("check03", true);
		SetQuestObjectActive(false);
		QuestClearCheck01.SetGameObjectActive(false);
		QuestClearCheck02.SetGameObjectActive(false);
		QuestClearCheck03.SetGameObjectActive(false);
		QuestCompleteMark01.SetGameObjectActive(false);
		QuestCompleteMark02.SetGameObjectActive(false);
		QuestCompleteMark03.SetGameObjectActive(false);
	}

	public void OpenWindow()
	{
		this.SetGameObjectActive(true);
		ResultQuestSprite.PlayDirection = SsAnimePlayDirection.Forward;
		ResultQuestSprite.Play();
		// The assignment replaces any earlier handler, so a finish handler left by CloseWindow
		// cannot also run here.
		ResultQuestSprite.AnimationFinished = delegate (SsSprite sss)
		{
			SetQuestObjectActive(true);
		};
	}

	public void CloseWindow()
	{
		// The texts are hidden before the reverse animation starts, so they never sit over a
		// closing window.
		SetQuestObjectActive(false);
		ResultQuestSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		ResultQuestSprite.AnimationFinished = delegate (SsSprite sss)
		{
			this.SetGameObjectActive(false);
		};
		ResultQuestSprite.Play();
	}

	/// <summary>
	/// Returns true only when pos hits the part named "part 1", after the click handler has run.
	/// Otherwise it returns false and nothing is called.
	/// </summary>
	public bool MouseProc(Vector3 pos)
	{
		if (ResultQuestSprite.CheckPointForInput(pos, "part 1"))
		{
			OnTurnButtonClicked();
			return true;
		}
		return false;
	}

	private void SetQuestObjectActive(bool b)
	{
		QuestText01.SetGameObjectActive(b);
		QuestText02.SetGameObjectActive(b);
		QuestText03.SetGameObjectActive(b);
		QuestReward01.SetGameObjectActive(b);
		QuestReward02.SetGameObjectActive(b);
		QuestReward03.SetGameObjectActive(b);
	}

	/// <summary>
	/// For the quest numbered 1 to 3, this plays the clear check once, then the completion mark
	/// once, and then calls onAnimationsFinished. Any other number plays nothing, and the callback
	/// is never called.
	/// </summary>
	public void PlayQuestCheck(int animeIndex, Action onAnimationsFinished)
	{
		int num = animeIndex;
		if (num != 1)
		{
			if (num != 2)
			{
				if (num == 3)
				{
					ResultQuestSprite.SetHideFlagAllFrameTemporary("check03", false);
					QuestClearCheck03.SetGameObjectActive(true);
					QuestClearCheck03.SetRendererEnable(true);
					QuestClearCheck03.PlayOnce(delegate
					{
						QuestCompleteMark03.SetGameObjectActive(true);
						QuestCompleteMark03.SetRendererEnable(true);
						QuestCompleteMark03.PlayOnce(delegate
						{
							// Once both animations finish, the matching parts on the window sprite
							// are forced visible so the check and mark stay on screen.
							SetQuestClearCheckVisible(3, true);
							SetQuestCompleteMarkVisivle(3, true);
							onAnimationsFinished();
						});
					});
				}
			}
			else
			{
				ResultQuestSprite.SetHideFlagAllFrameTemporary("check02", false);
				QuestClearCheck02.SetGameObjectActive(true);
				QuestClearCheck02.SetRendererEnable(true);
				QuestClearCheck02.PlayOnce(delegate
				{
					QuestCompleteMark02.SetGameObjectActive(true);
					QuestCompleteMark02.SetRendererEnable(true);
					QuestCompleteMark02.PlayOnce(delegate
					{
						SetQuestClearCheckVisible(2, true);
						SetQuestCompleteMarkVisivle(2, true);
						onAnimationsFinished();
					});
				});
			}
		}
		else
		{
			ResultQuestSprite.SetHideFlagAllFrameTemporary("check01", false);
			QuestClearCheck01.SetGameObjectActive(true);
			QuestClearCheck01.SetRendererEnable(true);
			QuestClearCheck01.PlayOnce(delegate
			{
				QuestCompleteMark01.SetGameObjectActive(true);
				QuestCompleteMark01.SetRendererEnable(true);
				QuestCompleteMark01.PlayOnce(delegate
				{
					SetQuestClearCheckVisible(1, true);
					SetQuestCompleteMarkVisivle(1, true);
					onAnimationsFinished();
				});
			});
		}
	}
}
