/*
 * Draws a character's HP as digit sprite parts plus a horizontally scaled gauge bar, and draws a
 * recovery countdown on a separate button sprite. The static helpers take the target sprite as a
 * parameter, and the instance methods apply them to MainSprite and RecoverButtonSprite. SetHP with
 * the data documents recalculates HP at the corrected current time. It redraws only when the
 * recovery value differs from the one cached in latestTotalSec, and after each redraw it calls
 * SetForceStopUpdateAlwaysAtEndFrame on MainSprite again.
 */
using System;
using UnityEngine;

public class HPGaugeComponent : LocalMono
{
	public string[] RecBtnUIPartsName = new string[] { "part 3", "part 1", "part 2", "part 8", "part 9", "num_10_hour", "num_1_hour", "num_10_min", "num_1_min", "num_10_sec", "num_1_sec"};
	public string[] BigRecBtnUIPartsName = new string[]{"part 1", "num_1_hour", "num_10_min", "num_1_min", "num_10_sec", "num_1_sec", "bt_txt", "part 1", "part 1 (8)"};

	public SsSprite MainSprite;
	public SsSprite RecoverButtonSprite;	

	// 前回表示したタイマー。
	int latestTotalSec;

	protected override void OnStart()
	{
		// MaxValue serves as a not-yet-drawn marker, so the first SetHP call neither matches the
		// cache nor takes the negative early return, and it redraws.
		latestTotalSec = Int32.MaxValue;
		base.OnStart ();

		MainSprite.SetForceStopUpdateAlwaysAtEndFrame();
	}

	public void SetRecoverButtohSpriteVisible(bool b)
	{
		RecoverButtonSprite.gameObject.SetActive(b);
	}
	//フィールド上部のバーのスプライトの表示を切り替える
	public void SetRecoverBarSpriteVisible(bool b)
	{
		MainSprite.gameObject.SetActive(b);
		MainSprite.SetForceStopUpdateAlwaysAtEndFrame(); 
	}
	
	/// <summary>
	/// Current HP fills the five digit parts ending in _l and max HP fills those ending in _r, most
	/// significant first. The gauge part is then scaled to 33 times hp/maxHp, so hp 50 of 100 gives
	/// a scale of 16.5.
	/// </summary>
	public static void SetHPProc(SsSprite target, int hp, int maxHp)
	{
		// 0未満だと画像出せないので。
		if (hp < 0) hp = 0;

		int[] currentHpInt = SystemExt.SplitToTrimmedDigit(hp, 5);
		target.SetPictAreaTemporaryForTrimmedDigit("num_10000_l", 0, 552, FontSize.L, currentHpInt[0]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_1000_l", 0, 552, FontSize.L, currentHpInt[1]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_100_l", 0, 552, FontSize.L, currentHpInt[2]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_10_l", 0, 552, FontSize.L, currentHpInt[3]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_1_l", 0, 552, FontSize.L, currentHpInt[4]);

		int[] maxHpInt = SystemExt.SplitToTrimmedDigit(maxHp, 5);
		target.SetPictAreaTemporaryForTrimmedDigit("num_10000_r", 0, 552, FontSize.L, maxHpInt[0]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_1000_r", 0, 552, FontSize.L, maxHpInt[1]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_100_r", 0, 552, FontSize.L, maxHpInt[2]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_10_r", 0, 552, FontSize.L, maxHpInt[3]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_1_r", 0, 552, FontSize.L, maxHpInt[4]);

		float barRate = (float)hp / (float)maxHp;
		if (barRate < 0.0f) { barRate = 0.0f; }
		target.SetScaleXAllFrameTemporary("gauge", 33.0f * barRate);
	}

	/// <summary>
	/// Hides obj when HP is full or b is false and shows it otherwise; a null obj is skipped.
	/// </summary>
	public static void SetRecoverButtonActive(int hp, int maxHp, bool b, GameObject obj)
	{
		if ( obj != null )
		{
			if (hp==maxHp || b == false) {
				obj.SetActive (false);
			} else {
				obj.SetActive (true);
			}
		}
	}

	/// <summary>
	/// Seconds and minutes are taken modulo 60 and hours from totalSec/3600, so 3725 is drawn as
	/// hour 1, minutes 02, seconds 05. A negative value is drawn as zero and also hides obj, which
	/// this method does not show again.
	/// </summary>
	public static void SetRecoverTimer(SsSprite TimerBaseSprite, int totalSec, GameObject obj)
	{
		//残り時間がマイナスの時は0:00:00固定にし、ボタンを非表示にする
		if( totalSec < 0 )
		{
			totalSec = 0;
			obj.SetActive(false);
		}

		// The animation name picks the layout: that animation reads digits at offset (1024, 0) in
		// FontSize.SS with two hour digits, and any other reads at (0, 552) in FontSize.L with
		// one.
		bool isVelrolixBig = (TimerBaseSprite.Animation.name == "hp_l_timer_bt_ssa");
		int left = isVelrolixBig ? 1024 : 0;
		int top = isVelrolixBig ? 0 : 552;
		FontSize size = isVelrolixBig ? FontSize.SS : FontSize.L;

		int[] secondsInt = SystemExt.SplitToDigit(totalSec%60, 2);
		int[] minutesInt = SystemExt.SplitToDigit((totalSec/60)%60, 2);
		if (isVelrolixBig) {
			int[] hoursInt = SystemExt.SplitToDigit((totalSec/3600)%60, 2);
			TimerBaseSprite.SetPictAreaTemporaryForDigit("num_10_hour", left, top, size, hoursInt[0]);
			TimerBaseSprite.SetPictAreaTemporaryForDigit("num_1_hour", left, top, size, hoursInt[1]);
		} else
		{
			int[] hoursInt = SystemExt.SplitToDigit((totalSec/3600)%60, 1);
			TimerBaseSprite.SetPictAreaTemporaryForDigit("num_1_hour", left, top, size, hoursInt[0]);
		}
		TimerBaseSprite.SetPictAreaTemporaryForDigit("num_10_min", left, top, size, minutesInt[0]);
		TimerBaseSprite.SetPictAreaTemporaryForDigit("num_1_min", left, top, size, minutesInt[1]);
		TimerBaseSprite.SetPictAreaTemporaryForDigit("num_10_sec", left, top, size, secondsInt[0]);
		TimerBaseSprite.SetPictAreaTemporaryForDigit("num_1_sec", left, top, size, secondsInt[1]);
	}

	public void SetHP(int hp, int maxHp)
	{
		SetHPProc(MainSprite, hp, maxHp);
		MainSprite.SetForceStopUpdateAlwaysAtEndFrame();
	}

	/// <summary>
	/// The value from GetTotalMinutesForFull is both the timer input and the change key. A repeat
	/// of the last drawn value, or a negative value after a negative one was drawn, returns before
	/// RecalcHPState, so HP is recalculated only when the shown timer changes.
	/// </summary>
	public void SetHP(HSDLocalDocuments doc, MainGameData main, HSDCharaEntry c, int maxHP)
	{
		// 回復してるかもしれないから計算

		// 現在時刻。
		int currentTimeEpoch = UnixEpochTimeLogic.GetUnixEpochTime (DateTime.UtcNow) - main.CorrectionSec;

		DateTime currentDateTime = UnixEpochTimeLogic.CreateDateTime (currentTimeEpoch);

		var totalMinutes = c.GetTotalMinutesForFull(currentDateTime);
		if (totalMinutes < 0 && latestTotalSec < 0)
		{
			return;
		}

		// 前回から変わってねーなら処理しねーよ。
		if (totalMinutes == latestTotalSec) 
			return;


		// HPゲージを更新
		c.RecalcHPState(doc, main);

		int currentHp=c.CurrentHP>=0?c.CurrentHP:0;
		
		//伸縮して加減を表示する部分
		SetHPProc(MainSprite, currentHp, maxHP);

		SetRecoverTimer(RecoverButtonSprite, totalMinutes, RecoverButtonSprite.gameObject);

		MainSprite.SetForceStopUpdateAlwaysAtEndFrame();

		// Cached only after a full redraw, so an early return keeps the previous key.
		latestTotalSec = totalMinutes;
	}

	/// <summary>
	/// HPゲージの表示更新（キャラ切り替え時のみ）
	/// </summary>
	/// <param name="c">char object.</param>
	public void SetHPByChangeChara(HSDCharaEntry c, int maxHP)
	{
		// HPゲージを更新
		int currentHp=c.CurrentHP>=0?c.CurrentHP:0;
		//伸縮して加減を表示する部分
		SetHPProc(MainSprite, currentHp, maxHP);

		MainSprite.SetForceStopUpdateAlwaysAtEndFrame();
	}

}
