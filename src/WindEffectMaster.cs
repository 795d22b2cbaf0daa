/*
 * Animates wind sprites: OnStart assigns patterns to sprites 0 to 6, so seven sprites and two
 * patterns are required. PlayWind gives each sprite a coroutine that waits 0 to 0.5 seconds,
 * places it at a random height up to 420 and replays its animation on every finish while the flag
 * holds. CancelWind clears the flag, ending loops after their current pass and hiding sprites
 * still waiting.
 */
using UnityEngine;
using System.Collections;

public class WindEffectMaster : LocalMono {
	public SsSprite[] WindEffects;
	public SsAnimation[] WindPatterns;
	bool playFlag;
	// Use this for initialization
	protected override void OnStart () {
		base.OnStart ();
		WindEffects[0].Animation = WindPatterns[1];
		WindEffects[1].Animation = WindPatterns[1];
		WindEffects[2].Animation = WindPatterns[1];
		WindEffects[3].Animation = WindPatterns[1];
		WindEffects[4].Animation = WindPatterns[1];
		WindEffects[5].Animation = WindPatterns[0];
		WindEffects[6].Animation = WindPatterns[0];
		playFlag = true;
	}
	public void PlayWind() {
		playFlag = true;
		foreach(var w in WindEffects) {
			StartCoroutine(playWindProc(w, Random.Range(0.0f, 0.5f)));
		}
	}
	public void CancelWind() {
		playFlag = false;
	}
	IEnumerator playWindProc(SsSprite target, float delay) {
		yield return new WaitForSeconds(delay);
		if(!playFlag) {
			target.gameObject.SetActive(false);
			yield break;
		}
		target.gameObject.SetActive(true);
		var pos = target.transform.localPosition;
		pos.y = Random.Range(0f, 420f);
		target.transform.localPosition = pos;
		target.PlayCount =1;
		target.AnimationFinished = (s) => {
			if(!playFlag)
				return;
			s.AnimFrame = 0;
			s.Play();
            };
		target.Play();
	}
}
