using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// SpriteStudioのセル画(SsSprite)を扱う共通処理
/// null安全な表示切替、一回再生、ボタンのブリンク、戦闘の当たり判定
/// </summary>
public static class LssProc
{
	/// <summary>ブリンクの点滅回数</summary>
	const int BlinkTimes = 3;
	/// <summary>ブリンクの消灯・点灯それぞれのフレーム数</summary>
	const int BlinkFrames = 3;
	/// <summary>敵ダメージ時のブリンク</summary>
	const int EnemyBlinkTimes = 2;
	const int EnemyBlinkFrames = 2;

	/// <summary>全体ブリンク中のセル画と、ブリンク前のレンダラー状態</summary>
	static readonly Dictionary<SsSprite, WholeBlinkState> wholeBlinks = new Dictionary<SsSprite, WholeBlinkState>();

	class WholeBlinkState
	{
		public int Count;
		public bool OriginalEnabled;
	}

	/// <summary>
	/// 同期ブリンク：ブリンク開始時に渡され、ブリンク終了を待って処理を行う
	/// </summary>
	public class BlinkProcess
	{
		bool finished;
		Action waiting = () => { };

		public bool IsFinished { get { return finished; } }

		public void WaitBlinkFinished(Action onFinished)
		{
			if (onFinished == null) { return; }
			if (finished)
			{
				onFinished();
				return;
			}
			waiting += onFinished;
		}

		internal void Finish()
		{
			finished = true;
			var w = waiting;
			waiting = () => { };
			w();
		}
	}

	#region 表示の切り替え

	public static void SetGameObjectActive(Component target, bool active)
	{
		if (target == null) { return; }
		target.gameObject.SetActive(active);
	}

	public static void SetGameObjectsActive(bool active, params Component[] targets)
	{
		if (targets == null) { return; }
		foreach (var t in targets)
		{
			SetGameObjectActive(t, active);
		}
	}

	public static void SetRendererEnable(Component target, bool enable)
	{
		if (target == null) { return; }
		var r = target.GetComponent<Renderer>();
		if (r == null) { return; }
		r.enabled = enable;
	}

	/// <summary>
	/// セル画のコンポーネント自体(アニメーション更新)とレンダラーの有効無効
	/// </summary>
	public static void SetMeAndRendererEnable(SsSprite target, bool enable)
	{
		if (target == null) { return; }
		target.enabled = enable;
		SetRendererEnable(target, enable);
	}

	#endregion

	#region アニメーション

	/// <summary>
	/// アニメーションを差し替える(null、同一アニメーションなら何もしない)
	/// </summary>
	/// <returns>アニメーションを差し替えたか</returns>
	public static bool SetAnimeSafety(SsSprite target, SsAnimation anime)
	{
		if (target == null || anime == null) { return false; }
		if (target.Animation == anime) { return false; }
		target.Animation = anime;
		return true;
	}

	/// <summary>
	/// アニメーションを差し替え、全パーツのマテリアルを差し替える
	/// </summary>
	public static void SetAnimeSafety(SsSprite target, SsAnimation anime, Material material)
	{
		SetAnimeSafety(target, anime);
		if (target == null || material == null) { return; }
		target.ChangeAllMaterial(material);
	}

	public static void SetPauseSafety(SsSprite target, bool pause)
	{
		if (target == null) { return; }
		target.SetPause(pause);
	}

	/// <summary>
	/// 再生終了時のコールバックを外す
	/// </summary>
	public static void ReleaseOnfinished(this SsSprite target)
	{
		if (target == null) { return; }
		target.AnimationFinished = null;
	}

	public static void SetPlayCount(int count, params SsSprite[] targets)
	{
		foreach (var t in targets)
		{
			if (t == null) { continue; }
			t.PlayCount = count;
		}
	}

	/// <summary>
	/// 先頭フレームへ巻き戻す
	/// </summary>
	public static void RewindAnime(params SsSprite[] targets)
	{
		foreach (var t in targets)
		{
			if (t == null) { continue; }
			t.AnimFrame = t.StartFrame;
		}
	}

	public static void Play(params SsSprite[] targets)
	{
		foreach (var t in targets)
		{
			if (t == null) { continue; }
			t.Play();
		}
	}

	/// <summary>
	/// 先頭から順方向に再生する
	/// </summary>
	public static void PlayForward(params SsSprite[] targets)
	{
		foreach (var t in targets)
		{
			if (t == null) { continue; }
			t.PlayDirection = SsAnimePlayDirection.Forward;
			t.AnimFrame = t.StartFrame;
			t.Play();
		}
	}

	/// <summary>
	/// 最終フレームから逆方向に再生する
	/// </summary>
	public static void PlayReverse(params SsSprite[] targets)
	{
		foreach (var t in targets)
		{
			if (t == null) { continue; }
			t.PlayDirection = SsAnimePlayDirection.Reverse;
			t.AnimFrame = t.EndFrame;
			t.Play();
		}
	}

	static void playOnceFrom(SsSprite target, SsAnimePlayDirection dir, float from, Action onFinished)
	{
		if (target == null) { return; }
		target.PlayDirection = dir;
		target.AnimFrame = from;
		target.PlayCount = 1;
		target.AnimationFinished = (SsSprite s) =>
		{
			ReleaseOnfinished(target);
			if (onFinished != null) { onFinished(); }
		};
		target.Play();
	}

	/// <summary>
	/// 先頭から一回だけ再生し、終わったら通知する
	/// </summary>
	public static void PlayOnce(SsSprite target, Action onFinished)
	{
		if (target == null) { return; }
		playOnceFrom(target, SsAnimePlayDirection.Forward, target.StartFrame, onFinished);
	}

	public static void PlayOnce(SsSprite target, SsAnimation anime, Action onFinished)
	{
		SetAnimeSafety(target, anime);
		PlayOnce(target, onFinished);
	}

	/// <summary>
	/// アニメーションとテクスチャを差し替えて一回再生
	/// </summary>
	public static void PlayOnce(SsSprite target, SsAnimation anime, Texture2D texture, Action onFinished)
	{
		SetAnimeSafety(target, anime);
		setTextureSafety(target, texture);
		PlayOnce(target, onFinished);
	}

	/// <summary>
	/// startFrameからendFrameまで一回再生
	/// </summary>
	public static void PlayOnce(SsSprite target, float startFrame, float endFrame, Action onFinished)
	{
		if (target == null) { return; }
		target.StartFrame = startFrame;
		target.EndFrame = endFrame;
		playOnceFrom(target, SsAnimePlayDirection.Forward, startFrame, onFinished);
	}

	public static void PlayOnceForward(SsSprite target)
	{
		PlayOnce(target, null);
	}

	public static void PlayOnceForward(SsSprite target, Action onFinished)
	{
		PlayOnce(target, onFinished);
	}

	/// <summary>
	/// 先頭からendFrameまで一回再生
	/// </summary>
	public static void PlayOnceForward(SsSprite target, float endFrame, Action onFinished)
	{
		if (target == null) { return; }
		target.EndFrame = endFrame;
		playOnceFrom(target, SsAnimePlayDirection.Forward, target.StartFrame, onFinished);
	}

	public static void PlayOnceReverse(SsSprite target)
	{
		PlayOnceReverse(target, null);
	}

	/// <summary>
	/// 最終フレームから先頭へ逆方向に一回再生
	/// </summary>
	public static void PlayOnceReverse(SsSprite target, Action onFinished)
	{
		if (target == null) { return; }
		playOnceFrom(target, SsAnimePlayDirection.Reverse, target.EndFrame, onFinished);
	}

	/// <summary>
	/// 繰り返し再生
	/// </summary>
	public static void PlayLoop(SsSprite target, SsAnimation anime)
	{
		if (target == null) { return; }
		SetAnimeSafety(target, anime);
		ReleaseOnfinished(target);
		target.PlayDirection = SsAnimePlayDirection.Forward;
		target.AnimFrame = target.StartFrame;
		target.PlayCount = 0;
		target.Play();
	}

	public static void PlayLoop(SsSprite target, SsAnimation anime, Texture2D texture)
	{
		SetAnimeSafety(target, anime);
		setTextureSafety(target, texture);
		PlayLoop(target, anime);
	}

	/// <summary>
	/// 最終フレームを一回だけ再生して、その絵で止める
	/// </summary>
	public static void PlayFinalFrameOnce(SsSprite target, SsAnimation anime, Texture2D texture)
	{
		if (target == null) { return; }
		SetAnimeSafety(target, anime);
		setTextureSafety(target, texture);
		ReleaseOnfinished(target);
		target.PlayDirection = SsAnimePlayDirection.Forward;
		target.AnimFrame = target.EndFrame;
		target.PlayCount = 1;
		target.Play();
	}

	static void setTextureSafety(SsSprite target, Texture2D texture)
	{
		if (target == null || texture == null) { return; }
		target.SetTextureToAllMaterial(texture);
	}

	/// <summary>
	/// 毎フレーム、現在フレームと終了したかを通知する。callbackがtrueを返すか、アニメーションが終わるまで
	/// </summary>
	public static void SetFrameCallback(SsSprite target, MonoBehaviour host, Func<float, bool, bool> callback)
	{
		if (target == null || host == null || callback == null) { return; }
		host.StartCoroutine(frameCallbackProc(target, callback));
	}

	static IEnumerator frameCallbackProc(SsSprite target, Func<float, bool, bool> callback)
	{
		while (true)
		{
			yield return null;
			if (target == null) { yield break; }
			bool isEnd = target.PlayDirection == SsAnimePlayDirection.Reverse
				? target.AnimFrame <= target.StartFrame
				: target.AnimFrame >= target.EndFrame;
			if (callback(target.AnimFrame, isEnd) || isEnd) { yield break; }
		}
	}

	#endregion

	#region ブリンク

	/// <summary>
	/// ボタンのパーツを点滅させ、終わったら通知する
	/// partが空ならセル画全体を点滅させる
	/// forceUpdate: 停止中のセル画でも表示を更新する
	/// </summary>
	public static void BlinkSprite(this SsSprite target, MonoBehaviour host, string part, bool forceUpdate, Action onFinished)
	{
		startBlink(target, host, new string[] { part }, forceUpdate, BlinkTimes, BlinkFrames, onFinished, null);
	}

	public static void BlinkWholeSprite(this SsSprite target, MonoBehaviour host, bool forceUpdate, Action onFinished)
	{
		startBlink(target, host, null, forceUpdate, BlinkTimes, BlinkFrames, onFinished, null);
	}

	public static void BlinkSpriteForSpecialParts(SsSprite target, MonoBehaviour host, string[] parts, bool forceUpdate, Action onFinished)
	{
		startBlink(target, host, parts, forceUpdate, BlinkTimes, BlinkFrames, onFinished, null);
	}

	/// <summary>
	/// UIボタン(複数パーツで構成)の点滅
	/// </summary>
	public static void BlinkSpritesForUI(SsSprite target, MonoBehaviour host, string[] parts, Action onFinished)
	{
		startBlink(target, host, parts, false, BlinkTimes, BlinkFrames, onFinished, null);
	}

	/// <summary>
	/// UIボタンの点滅を始め、すぐにonStartedを呼ぶ。点滅の終わりはBlinkProcess.WaitBlinkFinishedで待つ
	/// </summary>
	public static void BlinkSpritesForUISync(SsSprite target, MonoBehaviour host, string[] parts, Action<BlinkProcess> onStarted)
	{
		var bp = new BlinkProcess();
		startBlink(target, host, parts, false, BlinkTimes, BlinkFrames, null, bp);
		if (onStarted != null) { onStarted(bp); }
	}

	/// <summary>
	/// 敵の被ダメージ点滅
	/// </summary>
	public static void BlinkSpriteForEnemy(SsSprite target, MonoBehaviour host, string part, bool forceUpdate, Action onFinished)
	{
		startBlink(target, host, new string[] { part }, forceUpdate, EnemyBlinkTimes, EnemyBlinkFrames, onFinished, null);
	}

	static void startBlink(SsSprite target, MonoBehaviour host, string[] parts, bool forceUpdate,
		int times, int frames, Action onFinished, BlinkProcess bp)
	{
		var names = new List<string>();
		if (parts != null)
		{
			foreach (var p in parts)
			{
				if (!string.IsNullOrEmpty(p)) { names.Add(p); }
			}
		}

		if (host == null)
		{
			finishBlink(onFinished, bp);
			return;
		}

		if (target != null && names.Count == 0)
		{
			WholeBlinkState st;
			if (!wholeBlinks.TryGetValue(target, out st))
			{
				var r = target.GetComponent<Renderer>();
				st = new WholeBlinkState { OriginalEnabled = r == null || r.enabled };
				wholeBlinks[target] = st;
			}
			st.Count++;
		}

		host.StartCoroutine(blinkProc(target, names, forceUpdate, times, frames, onFinished, bp));
	}

	static IEnumerator blinkProc(SsSprite target, List<string> parts, bool forceUpdate,
		int times, int frames, Action onFinished, BlinkProcess bp)
	{
		for (int i = 0; i < times; ++i)
		{
			setBlinkVisible(target, parts, false, forceUpdate);
			for (int f = 0; f < frames; ++f) { yield return null; }
			setBlinkVisible(target, parts, true, forceUpdate);
			for (int f = 0; f < frames; ++f) { yield return null; }
		}

		endBlink(target, parts, forceUpdate);
		finishBlink(onFinished, bp);
	}

	static void setBlinkVisible(SsSprite target, List<string> parts, bool visible, bool forceUpdate)
	{
		if (target == null) { return; }
		if (parts.Count == 0)
		{
			SetRendererEnable(target, visible);
		}
		else
		{
			foreach (var p in parts)
			{
				target.SetForceVisible(p, visible);
			}
		}
		if (forceUpdate) { target.UpdateAlways(); }
	}

	static void endBlink(SsSprite target, List<string> parts, bool forceUpdate)
	{
		if (parts.Count == 0)
		{
			WholeBlinkState st;
			if (target != null && wholeBlinks.TryGetValue(target, out st))
			{
				st.Count--;
				if (st.Count <= 0)
				{
					wholeBlinks.Remove(target);
					SetRendererEnable(target, st.OriginalEnabled);
				}
			}
			// 破棄済みのセル画の記録を消す
			var gone = new List<SsSprite>();
			foreach (var k in wholeBlinks.Keys) { if (k == null) { gone.Add(k); } }
			foreach (var k in gone) { wholeBlinks.Remove(k); }
		}
		else if (target != null)
		{
			foreach (var p in parts)
			{
				target.ResetForceVisible(p);
			}
		}
		if (target != null && forceUpdate) { target.UpdateAlways(); }
	}

	static void finishBlink(Action onFinished, BlinkProcess bp)
	{
		if (onFinished != null) { onFinished(); }
		if (bp != null) { bp.Finish(); }
	}

	#endregion

	#region 当たり判定

	/// <summary>
	/// attackerの攻撃判定パーツがdefenderの防御判定パーツに当たっているか
	/// </summary>
	public static bool CombatHitTest(CombatObject attacker, CombatObject defender)
	{
		if (attacker == null || defender == null) { return false; }
		foreach (var ap in attacker.GetAttackHitTests())
		{
			if (!isOnField(ap == null ? null : ap.Source)) { continue; }
			foreach (var dp in defender.GetDefenceHitTests())
			{
				if (!isOnField(dp == null ? null : dp.Source)) { continue; }
				if (ap.Judge(dp)) { return true; }
			}
		}
		return false;
	}

	/// <summary>
	/// 両者の体(防御判定パーツ)が重なっているか
	/// </summary>
	public static bool OverlapHitTest(CombatObject a, CombatObject b)
	{
		if (a == null || b == null) { return false; }
		foreach (var da in a.GetDefenceHitTests())
		{
			if (!isOnField(da == null ? null : da.Source)) { continue; }
			foreach (var db in b.GetDefenceHitTests())
			{
				if (!isOnField(db == null ? null : db.Source)) { continue; }
				if (da.TestOverlap(db)) { return true; }
			}
		}
		return false;
	}

	static bool isOnField(SsSprite s)
	{
		return s != null && s.gameObject.activeInHierarchy;
	}

	#endregion
}
