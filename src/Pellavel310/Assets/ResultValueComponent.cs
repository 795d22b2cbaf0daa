/*
 * Animates a game result window: it counts up a total score over 120 frames, fills stacked red,
 * blue and yellow gauge bars, draws digit readouts, adds to a coin count and plays star
 * animations. InitResultData must run first; it stores the result and resets every display. The
 * caller then passes increasing frame numbers to SetDataInFrame. SetScoreResultData jumps straight
 * to the final values, and SetStarResultData or SetStarResultDataImmeidate shows the stars. Red
 * and blue effects are reported through CallbackForEffect, and a hit on the window's button
 * through OnTurnButtonClicked.
 */
using System;
using System.Linq;
using UnityEngine;

public class ResultValueComponent : LocalMono
{
	public SsSprite MainWindowSprite;
	public SsSprite Star01, Star02, Star03;
	public SsSprite NewRecordSprite;

	public TextMesh QuestReward01, QuestReward02, QuestReward03;
	public TextMesh QuestSubject01, QuestSubject02, QuestSubject03;

	/// <summary>
	/// Length of the count-up: at frame 120, diffScore * frame reaches ScoreForTotal, give or take
	/// float rounding.
	/// </summary>
	public const float TotalFrames = 120;
	private const float FullValueForY = 50000f;
	private const float FullValueForB = 50000f;
	private const float FullValueForR = 50000f;
	private const float FullValueForALL = 150000f;
	private const float RatioY = 0.333333333333f;
	private const float RatioB = 0.333333333333f;
	private const float RatioR = 0.333333333333f;
	/// <summary>
	/// Each ratio is one third, so a bar at 50000 adds 34.8 / 3 = 11.6 to the X scale, and all
	/// three bars full reach 34.8.
	/// </summary>
	private const float GaugeMultiply = 34.8f;

	// リザルトデータ関連
	PlayGrowExpResult result; // 経験値取得結果データ
	/// <summary>
	/// Score added per frame, ScoreForTotal / TotalFrames; SetDataInFrame multiplies it by the
	/// frame number.
	/// </summary>
	float diffScore;
	/// <summary>
	/// Coin gain per frame, taken from result.DiffCoin(TotalFrames) and scaled by the frame number
	/// in SetDataInFrame.
	/// </summary>
	float dCoin;

	// エフェクト発動フラグ
	bool isFiredR;
	bool isFiredB;
	bool isFiredY;
	bool isFiredDam;
	bool isFiredRes;
	bool isFiredEla;
	public System.Action<int> CallbackForEffect = (n) => { }; // エフェクト発動コールバック：1 -> red, 2 -> blue

	public System.Action OnTurnButtonClicked = () => { };

	/// <summary>
	/// Hides the three animated star objects and shows the window's static star parts instead, one
	/// per earned star; with 0 stars none are shown.
	/// </summary>
	private void SetStarsImmediate(int stars)
	{
		LssProc.SetGameObjectActive(Star01, false);
		LssProc.SetGameObjectActive(Star02, false);
		LssProc.SetGameObjectActive(Star03, false);

		MainWindowSprite.SetHideFlagAllFrameTemporary("star01", stars < 1);
		MainWindowSprite.SetHideFlagAllFrameTemporary("star02", stars < 2);
		MainWindowSprite.SetHideFlagAllFrameTemporary("star03", stars < 3);
	}

	/// <summary>
	/// Hides the static star parts, then plays the animated stars one after another; with 0 stars
	/// nothing plays.
	/// </summary>
	private void SetStars(int stars, bool playSound)
	{
		MainWindowSprite.SetHideFlagAllFrameTemporary("star01", true);
		MainWindowSprite.SetHideFlagAllFrameTemporary("star02", true);
		MainWindowSprite.SetHideFlagAllFrameTemporary("star03", true);

		if (stars >= 1)
		{
			// Each star's AnimationFinished handler starts the next star, so Star02 waits for
			// Star01 and Star03 waits for Star02; the sound plays just before each star.
			Star01.AnimationFinished = (sss) =>
			{
				if (stars >= 2)
				{
					Star02.AnimationFinished = (ssss) =>
					{
						if (stars >= 3)
						{
							if (playSound)
							{
								AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE31);
							}
							Star03.Play();
						}
					};
					if (playSound)
					{
						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE31);
					}
					Star02.Play();
				}
			};

			if (playSound)
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE31);
			}
			Star01.Play();
		}
	}

	/// <summary>
	/// The bars are cumulative: blue is drawn at red plus blue and yellow at blue plus yellow, so
	/// each bar's visible part past the one in front shows its own share. Example: red 25000, blue
	/// 0, yellow 0 gives 5.8 for all three scales.
	/// </summary>
	private void SetGauge(int yQuest, int bTime, int rDamage)
	{
		float rr = ((float)rDamage / FullValueForY) * GaugeMultiply * RatioY;
		float bb = rr + (((float)bTime / FullValueForB) * GaugeMultiply * RatioB);
		float yy = bb + (((float)yQuest / FullValueForR) * GaugeMultiply * RatioR);
		MainWindowSprite.SetScaleXAllFrameTemporary("gauge_red", rr);
		MainWindowSprite.SetScaleXAllFrameTemporary("gauge_blue", bb);
		MainWindowSprite.SetScaleXAllFrameTemporary("gauge_yellow", yy);
	}

	private void SetYellowScore(int score)
	{
		// One digit per part, most significant first: index 0 feeds the ten-thousands part.
		int[] scoreDigits = SystemExt.SplitToTrimmedDigit(score, 5);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_10000", 616, 40, 24, scoreDigits[0]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_1000", 616, 40, 24, scoreDigits[1]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_100", 616, 40, 24, scoreDigits[2]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_10", 616, 40, 24, scoreDigits[3]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_1", 616, 40, 24, scoreDigits[4]);
	}

	private void SetRedScore(int score)
	{
		int[] scoreDigits = SystemExt.SplitToTrimmedDigit(score, 5);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_10000", 616, 88, 24, scoreDigits[0]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1000", 616, 88, 24, scoreDigits[1]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_100", 616, 88, 24, scoreDigits[2]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_10", 616, 88, 24, scoreDigits[3]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1", 616, 88, 24, scoreDigits[4]);
	}

	private void SetBlueScore(int score)
	{
		int[] scoreDigits = SystemExt.SplitToTrimmedDigit(score, 5);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_10000", 616, 64, 24, scoreDigits[0]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_1000", 616, 64, 24, scoreDigits[1]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_100", 616, 64, 24, scoreDigits[2]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_10", 616, 64, 24, scoreDigits[3]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_1", 616, 64, 24, scoreDigits[4]);
	}

	private void SetTotalScore(int score)
	{
		int[] scoreDigits = SystemExt.SplitToTrimmedDigit(score, 6);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_total_100000", 616, 0, 32, scoreDigits[0]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_total_10000", 616, 0, 32, scoreDigits[1]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_total_1000", 616, 0, 32, scoreDigits[2]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_total_100", 616, 0, 32, scoreDigits[3]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_total_10", 616, 0, 32, scoreDigits[4]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_total_1", 616, 0, 32, scoreDigits[5]);
	}

	private void SetTotalDamage(int damage)
	{
		// Clamped so the value fits the five digit parts; 120000 shows as 99999.
		if (damage > 99999) { damage = 99999; }
		Debug.Log(string.Format("TotalDamage = {0}", damage));
		int[] damageDigits = SystemExt.SplitToTrimmedDigit(damage, 5);
		int x = 472;
		int y = 776;
		int size = 16;
		string[] parts = new string[] {
			"num_r_t_10000", "num_r_t_1000", "num_r_t_100", "num_r_t_10", "num_r_t_1" };
		SetActiveDigitPartsByName(parts, damageDigits, MainWindowSprite);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_t_10000", x, y, size, damageDigits[0]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_t_1000", x, y, size, damageDigits[1]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_t_100", x, y, size, damageDigits[2]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_t_10", x, y, size, damageDigits[3]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_t_1", x, y, size, damageDigits[4]);
	}

	private void SetRestoreTime(int time)
	{
		// Clamped to 999 so the value fits the three digit parts.
		if (time > 999) { time = 999; }
		Debug.Log(string.Format("RestoreTime = {0}", time));
		int[] damageDigits = SystemExt.SplitToTrimmedDigit(time, 3);
		int x = 472;
		int y = 800;
		int size = 16;
		string[] parts = new string[] {
			"num_b_t_100", "num_b_t_10", "num_b_t_1" };
		SetActiveDigitPartsByName(parts, damageDigits, MainWindowSprite);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_t_100", x, y, size, damageDigits[0]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_t_10", x, y, size, damageDigits[1]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_b_t_1", x, y, size, damageDigits[2]);
	}

	private void SetElapsedTime(int time)
	{
		if (time > 999) { time = 999; }
		Debug.Log(string.Format("ElapsedTime = {0}", time));
		int[] damageDigits = SystemExt.SplitToTrimmedDigit(time, 3);
		int x = 472;
		int y = 824;
		int size = 16;
		string[] parts = new string[] {
			"num_y_t_100", "num_y_t_10", "num_y_t_1" };
		SetActiveDigitPartsByName(parts, damageDigits, MainWindowSprite);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_t_100", x, y, size, damageDigits[0]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_t_10", x, y, size, damageDigits[1]);
		MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_y_t_1", x, y, size, damageDigits[2]);
	}

	/// <summary>
	/// Hides leading zero digits by finding the first nonzero digit and showing only the parts from
	/// there on. Example: digits [0,0,4,0,7] hide parts 0 and 1 and show 407. parts must be at
	/// least as long as digits.
	/// </summary>
	public static void SetActiveDigitPartsByName(string[] parts, int[] digits, SsSprite target)
	{
		int startDigit = 0;
		for (int i = 0; i < digits.Length; i++)
		{
			// When all digits are zero, only the last part stays visible, so a single 0 is drawn.
			if ((i == digits.Length - 1) && (digits[i] == 0))
			{
				startDigit = digits.Length - 1;
			}
			if (digits[i] != 0)
			{
				startDigit = i;
				break;
			}
		}

		for (int i = 0; i < digits.Length; i++)
		{
			if (i >= startDigit)
			{
				target.SetForceVisible(parts[i], true);
			}
			else
			{
				target.SetForceVisible(parts[i], false);
			}
		}
	}

	// n = 1, 2, 3
	public void SetQuestClearCheckVisible(int no1to3, bool visible)
	{
		// Numbers other than 1, 2 and 3 change nothing.
		switch (no1to3)
		{
		case 1:
			MainWindowSprite.SetForceVisible("check01", visible);
			break;
		case 2:
			MainWindowSprite.SetForceVisible("check02", visible);
			break;
		case 3:
			MainWindowSprite.SetForceVisible("check03", visible);
			break;
		}
	}

	/// <summary>
	/// When growForResult is null, every display is zeroed and the later per-frame and final calls
	/// return at once. Otherwise the coin total starts at BeforeCoin with a zero gain, the displays
	/// are zeroed, and the per-frame rates are set.
	/// </summary>
	public void InitResultData(PlayGrowExpResult growForResult, string[] descs, string[] rewards)
	{
		this.result = growForResult;
		if (result == null)
		{
			this.SetStars(0, false);
			this.SetGauge(0, 0, 0);
			this.SetYellowScore(0);
			this.SetRedScore(0);
			this.SetBlueScore(0);
			this.SetTotalScore(0);
			this.SetTotalDamage(0);
			this.SetRestoreTime(0);
			this.SetElapsedTime(0);

			isFiredR = false;
			isFiredB = false;
			isFiredY = false;

			diffScore = 0;

			ResultCoCrComponent.SetCoinProc(MainWindowSprite, 0);
			dCoin = 0;
			ResultCoCrComponent.SetCoinPlusProc(MainWindowSprite, 0);

			return;
		}

		ResultCoCrComponent.SetCoinProc(MainWindowSprite, result.BeforeCoin);
		dCoin = result.DiffCoin(TotalFrames);
		ResultCoCrComponent.SetCoinPlusProc(MainWindowSprite, 0);

		this.SetStars(0, false);
		this.SetGauge(0, 0, 0);
		this.SetYellowScore(0);
		this.SetRedScore(0);
		this.SetBlueScore(0);
		this.SetTotalScore(0);
		this.SetTotalDamage(0);
		this.SetRestoreTime(0);
		this.SetElapsedTime(0);

		isFiredR = false;
		isFiredB = false;
		isFiredY = false;

		// Example: ScoreForTotal 1200 gives 10 points per frame.
		diffScore = result.ScoreForTotal / ResultValueComponent.TotalFrames;
	}

	/// <summary>
	/// Spends the running total bothScore across the segments in a fixed order: damage, red,
	/// restore time, blue, elapsed time, then yellow. Each segment takes what is left after the
	/// earlier segments' full amounts, clamped to 0 and its own maximum. Example: bothScore 300,
	/// TotalDamage 100, ScoreForRed 150 and TotalRestoreTime 80. Damage shows 100, red 150 and
	/// restore 50, while blue gets 300-100-150-80 = -30, which shows as 0.
	/// </summary>
	public void SetDataInFrame(int currentFrame)
	{
		if (result == null) { return; }
		ResultCoCrComponent.SetCoinPlusProc(MainWindowSprite, (int)(dCoin * currentFrame));
		int bothScore = (int)(diffScore * currentFrame);
		int damageScore = bothScore <= result.TotalDamage ? bothScore : result.TotalDamage;
		if ((!isFiredDam) && bothScore > result.TotalDamage)
		{
			isFiredDam = true;
		}

		int redScore = bothScore - result.TotalDamage;
		int redScore2 = redScore <= result.ScoreForRed ? Mathf.Max(0, redScore) : result.ScoreForRed;
		// Fires once, on the first frame the running total passes the end of the red segment; the
		// flag blocks repeats until InitResultData clears it.
		if ((!isFiredR) && redScore > result.ScoreForRed)
		{
			isFiredR = true;
			CallbackForEffect(1);
		}

		int restoreTime = bothScore - result.TotalDamage - result.ScoreForRed; // 回復秒以降のスコア
		int restoreTime2 = restoreTime <= result.TotalRestoreTime ? Mathf.Max(0, restoreTime) : result.TotalRestoreTime; // 回復秒数増加分スコアが最大値に達したとき
		if ((!isFiredRes) && restoreTime > result.TotalRestoreTime)
		{
			isFiredRes = true;
		}

		int blueScore = bothScore - result.TotalDamage - result.ScoreForRed - result.TotalRestoreTime; // 回復秒以降のスコア
		int blueScore2 = blueScore <= result.ScoreForBlue ? Mathf.Max(0, blueScore) : result.ScoreForBlue;
		// Same one-time rule for blue; the blue effect is reported as 2.
		if ((!isFiredB) && blueScore > result.ScoreForBlue)
		{
			isFiredB = true;
			CallbackForEffect(2);
		}

		int elaTime = bothScore - result.TotalDamage - result.ScoreForRed - result.TotalRestoreTime - result.ScoreForBlue; // 経過秒以降のスコア
		int elaTime2 = elaTime <= result.ElapsedTime ? Mathf.Max(0, elaTime) : result.ElapsedTime; // 経過秒増加分スコアが最大値に達したとき
		if ((!isFiredEla) && elaTime > result.ElapsedTime)
		{
			isFiredEla = true;
		}

		int yellowScore = bothScore - result.TotalDamage - result.ScoreForRed - result.TotalRestoreTime - result.ScoreForBlue - result.ElapsedTime; // 経過秒以降のスコア
		// Yellow is the last segment, so nothing takes its overflow and no effect callback is sent
		// for it.
		int yellowScore2 = yellowScore <= result.ScoreForYellow ? Mathf.Max(0, yellowScore) : result.ScoreForYellow;
		SetGauge(yellowScore2, blueScore2, redScore2);
		SetYellowScore(yellowScore2);
		SetRedScore(redScore2);
		SetBlueScore(blueScore2);
		// The total readout takes bothScore unclamped, so it runs ahead of the segments while they
		// are still filling.
		SetTotalScore(bothScore);
		SetTotalDamage(damageScore);
		SetRestoreTime(restoreTime2);
		SetElapsedTime(elaTime2);
	}

	/// <summary>
	/// Shows the final values without animation; the coin gain shown is AfterCoin - BeforeCoin.
	/// </summary>
	public void SetScoreResultData()
	{
		if (result == null) { return; }

		ResultCoCrComponent.SetCoinProc(MainWindowSprite, result.BeforeCoin);
		ResultCoCrComponent.SetCoinPlusProc(MainWindowSprite, result.AfterCoin - result.BeforeCoin);

		SetGauge(result.ScoreForYellow, result.ScoreForBlue, result.ScoreForRed);
		SetYellowScore(result.ScoreForYellow);
		SetRedScore(result.ScoreForRed);
		SetBlueScore(result.ScoreForBlue);
		SetTotalScore(result.ScoreForTotal);
		SetTotalDamage(result.TotalDamage);
		SetRestoreTime(result.TotalRestoreTime);
		SetElapsedTime(result.ElapsedTime);
	}

	public void SetStarResultData()
		{
			if (result == null) { return; }

			// Plays the chained star animations with sound.
			this.SetStars(result.ScoreStars, true);
		}

	public void SetStarResultDataImmeidate()
		{
			if (result == null) { return; }

			// Shows the earned stars at once, with no animation or sound.
			this.SetStarsImmediate(result.ScoreStars);
		}

	protected override void OnStart()
	{
		base.OnStart();
	}

	#region input

	/// <summary>
	/// Plays the window animation backwards, then releases the finished sprite and deactivates this
	/// object.
	/// </summary>
	public void CloseWindow()
	{
		MainWindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		MainWindowSprite.AnimationFinished = sss =>
		{
			LssProc.ReleaseOnfinished(sss);
			this.SetGameObjectActive(false);
		};
		MainWindowSprite.Play();
	}

	#endregion

	#region input

	public bool MouseProc(Vector3 pos)
	{
		// Returns true only when pos hits the part named "part 1", after invoking
		// OnTurnButtonClicked; callers can treat true as input consumed.
		if (MainWindowSprite.CheckPointForInput(pos, "part 1"))
		{
			OnTurnButtonClicked();
			return true;
		}
		return false;
	}

	#endregion
}
