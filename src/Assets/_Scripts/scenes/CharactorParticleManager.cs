/*
 * Plays combat particle effects. These are a shared hit effect, normal and boss kill effects, and
 * one hit effect for each attack attribute, and each is moved to the given position and replayed.
 * Extra effects instantiated by Create are kept in lists per id and addressed by id and index.
 * OnAwake builds the attribute array and the dictionary, and OnStart stops the fixed effects so
 * none of them plays at scene start.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharactorParticleManager : LocalMono
{
	/// <summary>
	/// 敵からヒットした時のエフェクト.
	/// </summary>
	public ParticleSystem PSHitEffect;

	/// <summary>
	/// キルエフェクト.
	/// </summary>
	public ParticleSystem PSKillEffect;

	/// <summary>
	/// ボス撃破時のキルエフェクト.
	/// </summary>
	public ParticleSystem PSBossKillEffect;

	/// <summary>
	/// 特性応じたヒットエフェクト.火
	/// </summary>
	public ParticleSystem PSHitEffectFire;

	/// <summary>
	/// 特性応じたヒットエフェクト.水
	/// </summary>
	public ParticleSystem PSHitEffectWater;

	/// <summary>
	/// 特性応じたヒットエフェクト.
	/// </summary>
	public ParticleSystem PSHitEffectWood;

	/// <summary>
	/// 特性応じたヒットエフェクト.
	/// 光
	/// </summary>
	public ParticleSystem PSHitEffectLight;

	/// <summary>
	/// 特性応じたヒットエフェクト.
	/// 闇
	/// </summary>
	public ParticleSystem PSHitEffectDark;

	/// <summary>
	/// Holds the attribute hit effects in OnAwake's order for stopping and pausing them as a group;
	/// entries may be null.
	/// </summary>
	ParticleSystem[] attrEffects;

	// SSエフェクト用パーティクル.
	Dictionary<int, List<ParticleSystem>> sa_particles;

	void StopForStart()
	{
		var a = new ParticleSystem[] {
			PSHitEffect,
			PSKillEffect,
			PSBossKillEffect,

			PSHitEffectFire,
			PSHitEffectWater,
			PSHitEffectWood,
			PSHitEffectLight,
			PSHitEffectDark
		};

		// Effects that are not assigned are skipped.
		foreach (var p in a) {
			if (p == null) {
				continue;
			}
			p.Stop();
		}
		foreach (var i in attrEffects) {
			if (i == null) {
				continue;
			}
			i.Stop();
		}
	}

	/// <summary>
	/// 属性応じたヒットエフェクト
	/// </summary>
	/// <param name="t"></param>
	/// <param name="v"></param>
	public void PlayAttrHitEffect(HSActiveAttrType t, Vector3 v)
	{
		// Attributes other than the five attack types play nothing, and so does an attribute whose
		// effect is not assigned.
		ParticleSystem target = null;
		switch (t) {
		case HSActiveAttrType.AttackFire:
			target = PSHitEffectFire;
			break;

		case HSActiveAttrType.AttackWater:
			target = PSHitEffectWater;
			break;

		case HSActiveAttrType.AttackWood:
			target = PSHitEffectWood;
			break;

		case HSActiveAttrType.AttackLight:
			target = PSHitEffectLight;
			break;

		case HSActiveAttrType.AttackDark:
			target = PSHitEffectDark;
			break;

		default:
			return;
		}

		if (target == null) {
			return;
		}

		target.transform.position = v;
		target.Play();
	}

	/// <summary>
	/// ヒットエフェクトの再生.
	/// </summary>
	/// <param name="position"></param>
	public void PlayHitEffect(Vector3 position)
	{
		PSHitEffect.transform.position = position;
		PSHitEffect.Play();
	}

	public ParticleSystem PlayKillEffect(EnemyScript es)
	{
		return PlayKillEffect(es.gameObject.transform.position, es.IsBossFlag);
	}

	public ParticleSystem PlayKillEffect(Vector3 position, bool isBoss)
	{
		// Returns whichever system was played.
		if (isBoss) {
			PSBossKillEffect.transform.position = position;
			PSBossKillEffect.Play();
			return PSBossKillEffect;
		}

		PSKillEffect.transform.position = position;
		PSKillEffect.Play();
		return PSKillEffect;
	}

	/// <summary>
	/// ヒットエフェクト類をポーズモードへ移行.
	/// </summary>
	/// <param name="b"></param>
	public void SetHitEffectPause(bool b)
	{
		// Pausing touches only effects that are playing, and resuming touches only those that are
		// paused, so an effect that has already ended is not restarted.
		if (b) {
			if (PSHitEffect.isPlaying) {
				PSHitEffect.Pause();
			}
			foreach (var i in attrEffects) {
				if (i != null && i.isPlaying) {
					i.Pause();
				}
			}
		}
		else {
			if (PSHitEffect.isPaused) {
				PSHitEffect.Play();
			}
			foreach (var i in attrEffects) {
				if (i != null && i.isPaused) {
					i.Play();
				}
			}

		}
	}

	/// <summary>
	/// キルエフェクトをポーズモードへ移行.
	/// </summary>
	public void SetKillEffectPause(bool b)
	{
		if (b) {
			if (PSKillEffect.isPlaying) {
				PSKillEffect.Pause();
			}
		}
		else {
			if (PSKillEffect.isPaused) {
				PSKillEffect.Play();
			}
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		sa_particles = new Dictionary<int, List<ParticleSystem>>();

		attrEffects = new ParticleSystem[] {
			PSHitEffectFire,
			PSHitEffectWater,
			PSHitEffectWood,
			PSHitEffectLight,
			PSHitEffectDark
		};
	}

	protected override void OnStart()
	{
		base.OnStart();
		StopForStart();
	}

	public void Create(int id, GameObject[] extraParticles)
	{
		// A null array adds nothing, not even an empty list for the id. Repeated calls with the
		// same id append, so indices continue after the earlier entries.
		if (extraParticles == null) {
			return;
		}

		if (!sa_particles.ContainsKey(id)) {
			sa_particles[id] = new List<ParticleSystem>();
		}

		for (int i = 0; i < extraParticles.Length; i++) {

			var eparticle = Instantiate(extraParticles[i]) as GameObject;
			var rps = eparticle.transform.localPosition;

			// Assigning parent keeps the world position, so the prefab's local offset is restored
			// afterwards to place the effect relative to this manager.
			eparticle.transform.parent = gameObject.transform;
			eparticle.transform.localPosition = rps;

			var pss = eparticle.GetComponent<ParticleSystem>();
			// Pausing right after instantiation keeps the effect from playing until PlaySAParticle
			// is called.
			pss.Pause();

			sa_particles[id].Add(pss);
		}
	}

	public void PlaySAParticle(int currentSANo, int i)
	{
		// The id must have been registered by Create and i must lie within its list, or the lookup
		// throws.
		sa_particles[currentSANo][i].Play();
	}

	public void PlaySAParticle(int currentSANo, int i, Vector2 pos)
	{
		sa_particles[currentSANo][i].SetPosition2D(pos);
		PlaySAParticle(currentSANo, i);
	}

	public void MoveSAParticleByFrame(int currentSANo, int i, Vector2 pos)
	{
		sa_particles[currentSANo][i].SetPosition2D(pos);
	}

	/// <summary>
	/// Stop halts emission but leaves the particles already alive, whereas StopSAParticle also
	/// clears them.
	/// </summary>
	public void StopPauseSAParticle(int currentSANo, int i)
	{
		sa_particles[currentSANo][i].Stop();
	}

	public void StopSAParticle(int currentSANo, int i)
	{
		sa_particles[currentSANo][i].Stop();
		sa_particles[currentSANo][i].Clear();
	}
}
