/*
 * Attaches particle effects to game objects. Each Provide method looks for a direct child of the
 * target with a fixed name; if there is none, it clones the matching prefab field, gives the clone
 * that name and parents it under the target. The name is what lets repeat calls reuse the same
 * system instead of spawning another. Each call builds a new controller around that system, and
 * the controller subclass decides how PlayMainParticle behaves. The two EnemyScript overloads also
 * cache their controller in the enemy's ParticleList and hand back that same object.
 */
using UnityEngine;

public class ParticleMaster : LocalMono
{
	/// <summary>
	/// Nothing is cached here, so two calls return two PlainParticleController objects over one
	/// ParticleSystem, each with its own paused-state flag. Pausing through one and resuming
	/// through the other will not restart the effect.
	/// </summary>
	public ParticleControllerBase ProvideBuffSourceParticle(Transform target)
	{
		string name = ParticleMaster.BuffSourceParticle;
		PlainParticleController plainParticleController = new PlainParticleController();
		// Transform.Find with a name that has no slash looks only at direct children, so a match
		// deeper in the hierarchy is missed and a second copy is cloned.
		Transform transform = target.Find(name);
		if (transform != null)
		{
			// GetComponent returns null when the child has no ParticleSystem; the controller then
			// holds null, and StopParticle is the only controller member that checks for it.
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.BuffFrom;
			// Instantiate on a component clones its whole GameObject and returns the clone's
			// ParticleSystem; BuffFrom must be set, since instantiating null throws.
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			// Unity gives clones a (Clone) suffix; overwriting it with the fixed name is what lets
			// the Find above match this object on the next call.
			particleSystem.gameObject.name = name;
			// The clone stays inactive while it is reparented and moved, and is activated again
			// only at its final local position.
			particleSystem.SetActive(false);
			// Assigning parent keeps the world position, which is why localPosition is reset to
			// zero next, putting the effect at the target's origin.
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Same lookup-or-clone as the buff-source method, but with its own child name and the BuffTo
	/// prefab, so one target can carry both buff effects at once.
	/// </summary>
	public ParticleControllerBase ProvideBuffToParticle(Transform target)
	{
		string name = ParticleMaster.BuffToParticle;
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.BuffTo;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Example: on an enemy without a SlowParticle child, the first call clones Slow and attaches
	/// it; a second call finds that child and wraps the same system in a fresh controller.
	/// </summary>
	public ParticleControllerBase ProvideSlowParticle(Transform target)
	{
		// Renaming this literal would leave children already created under the old name unmatched
		// by the Find below, so another clone would be added beside them.
		string name = "SlowParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.Slow;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// The returned PlainParticleController activates the object before playing, so this effect can
	/// start again after StopParticle has deactivated it.
	/// </summary>
	public ParticleControllerBase ProvideFireExpParticle(Transform target)
	{
		string name = "FireExpParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			// When the child already exists, the FireExp prefab is not read at all; it is needed
			// only the first time for each target.
			ParticleSystem particleSystem = this.FireExp;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// The child name differs from FireExpParticle, so a small and a large fire explosion can both
	/// hang under one target, each cloned from its own prefab.
	/// </summary>
	public ParticleControllerBase ProvideLargeFireExpParticle(Transform target)
	{
		string name = "LargeFireExpParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.LargeFireExp;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Nothing here calls Play; whether the clone starts on activation depends on the prefab's own
	/// settings, and otherwise callers start it with PlayMainParticle.
	/// </summary>
	public ParticleControllerBase ProvideFireTailParticle(Transform target)
	{
		string name = "FireTailParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.FireTail;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Find matches the whole name exactly, so FireTailSParticle and FireTailParticle are separate
	/// children and never reuse each other.
	/// </summary>
	public ParticleControllerBase ProvideFireTailSParticle(Transform target)
	{
		string name = "FireTailSParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.FireTailS;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// A null target throws at the Find call before anything is cloned.
	/// </summary>
	public ParticleControllerBase ProvideWaterExpParticle(Transform target)
	{
		string name = "WaterExpParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			// Each new target gets its own clone of WaterExp; the prefab itself is never parented
			// or activated.
			ParticleSystem particleSystem = this.WaterExp;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Returns a PlainParticleController over the WaterTailParticle child, cloning WaterTail only
	/// when that child is missing.
	/// </summary>
	public ParticleControllerBase ProvideWaterTailParticle(Transform target)
	{
		string name = "WaterTailParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.WaterTail;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// The attached clone is a child of target, so destroying the target's GameObject destroys the
	/// effect with it.
	/// </summary>
	public ParticleControllerBase ProvideIceTailParticle(Transform target)
	{
		string name = "IceTailParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			// Only localPosition is reset after reparenting; the clone's rotation and scale stay
			// as the parent assignment left them.
			ParticleSystem particleSystem = this.IceTail;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Lookup-or-clone for the IceExpParticle child using the IceExp prefab. The result is not
	/// cached, so keep the returned controller if a later pause and resume must match.
	/// </summary>
	public ParticleControllerBase ProvideIceExpParticle(Transform target)
	{
		string name = "IceExpParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.IceExp;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Returns a PlainParticleController for the LightTailParticle child, cloned from LightTail on
	/// first use for each target.
	/// </summary>
	public ParticleControllerBase ProvideLightTailParticle(Transform target)
	{
		string name = "LightTailParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.LightTail;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// A target that already carries a LightLineParticle child works even if LightLine is unset,
	/// because the prefab is read only in the clone branch.
	/// </summary>
	public ParticleControllerBase ProvideLightLineParticle(Transform target)
	{
		string name = "LightLineParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.LightLine;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Lookup-or-clone for the LightExpParticle child with the LightExp prefab; PlayMainParticle on
	/// the result does nothing while the system is already playing.
	/// </summary>
	public ParticleControllerBase ProvideLightExpParticle(Transform target)
	{
		string name = "LightExpParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.LightExp;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Returns a PlainParticleController for the DarkTailParticle child, cloning DarkTail when the
	/// target lacks it.
	/// </summary>
	public ParticleControllerBase ProvideDarkTailParticle(Transform target)
	{
		string name = "DarkTailParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.DarkTail;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// DarkEffectParticle is a separate child from the dark tail and explosion effects, so all
	/// three can be present on one target at once.
	/// </summary>
	public ParticleControllerBase ProvideDarkEffectParticle(Transform target)
	{
		string name = "DarkEffectParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.DarkEffect;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Lookup-or-clone for the DarkExpParticle child using the DarkExp prefab, placed at the
	/// target's local origin.
	/// </summary>
	public ParticleControllerBase ProvideDarkExpParticle(Transform target)
	{
		string name = "DarkExpParticle";
		PlainParticleController plainParticleController = new PlainParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.DarkExp;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Unlike the Transform overloads, this one caches per enemy: a ParticleList hit returns the
	/// stored controller itself, so repeated calls share one CrashSmokeParticleController and its
	/// paused-state flag.
	/// </summary>
	public ParticleControllerBase ProvideSmokeParticle(EnemyScript target)
	{
		string text = "CrashSmokeParticle";
		if (target.ParticleList.ContainsKey(text))
		{
			return target.ParticleList[text];
		}
		// CrashSmokeParticleController is used so that playing resets the particle cap and
		// emission rate before starting.
		CrashSmokeParticleController crashSmokeParticleController = new CrashSmokeParticleController();
		Transform transform = target.transform.Find(text);
		if (transform != null)
		{
			// A child found by name is wrapped but not stored in ParticleList, so each call in
			// that case builds a new controller.
			crashSmokeParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.CrashSmoke;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = text;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target.transform;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			crashSmokeParticleController.MainParticle = particleSystem;
			// Recording the controller under the child name makes the next call for this enemy
			// return it from the check above.
			target.ParticleList[text] = crashSmokeParticleController;
		}
		return crashSmokeParticleController;
	}

	/// <summary>
	/// offset counts only when the effect is first cloned; after that the cached controller is
	/// returned and offset is ignored. For example, a later call with (0, 2, 0) leaves the effect
	/// where the first call put it.
	/// </summary>
	public ParticleControllerBase ProvideHardAttackParticle(EnemyScript target, Vector3 offset)
	{
		string text = "CrashHardAttackParticle";
		if (target.ParticleList.ContainsKey(text))
		{
			return target.ParticleList[text];
		}
		PlainParticleController plainParticleController = new PlainParticleController();
		// The name is looked up on the enemy's own transform, so the child must sit directly under
		// the enemy's GameObject.
		Transform transform = target.transform.Find(text);
		if (transform != null)
		{
			plainParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.HardAttack;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = text;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target.transform;
			// Set after parenting, so offset is measured in the enemy's local space rather than
			// world space.
			particleSystem.transform.localPosition = offset;
			particleSystem.SetActive(true);
			plainParticleController.MainParticle = particleSystem;
			target.ParticleList[text] = plainParticleController;
		}
		return plainParticleController;
	}

	/// <summary>
	/// Not cached; wraps the system in a PoisonParticleController, whose play activates the object
	/// before starting it.
	/// </summary>
	public ParticleControllerBase ProvidePoisonParticle(Transform target)
	{
		string name = "PoisonParticle";
		PoisonParticleController poisonParticleController = new PoisonParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			poisonParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			// The Poision prefab field is read only here, when the target has no PoisonParticle
			// child yet.
			ParticleSystem particleSystem = this.Poision;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			poisonParticleController.MainParticle = particleSystem;
		}
		return poisonParticleController;
	}

	/// <summary>
	/// Lookup-or-clone for the StunParticle child using the Stun prefab, wrapped in a
	/// StunParticleController; like the poison method, it keeps no cache.
	/// </summary>
	public ParticleControllerBase ProvideStunParticle(Transform target)
	{
		string name = "StunParticle";
		StunParticleController stunParticleController = new StunParticleController();
		Transform transform = target.Find(name);
		if (transform != null)
		{
			stunParticleController.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = this.Stun;
			particleSystem = (UnityEngine.Object.Instantiate(particleSystem) as ParticleSystem);
			particleSystem.gameObject.name = name;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			stunParticleController.MainParticle = particleSystem;
		}
		return stunParticleController;
	}

	/// <summary>
	/// Also the child object's name, so Transform.Find with this constant on a target locates a
	/// buff-source effect that an earlier call attached.
	/// </summary>
	public const string BuffSourceParticle = "BuffSourceParticle";

	/// <summary>
	/// Child name for the buff-target effect, used the same way as BuffSourceParticle.
	/// </summary>
	public const string BuffToParticle = "BuffToParticle";

	/// <summary>
	/// The prefabs below are cloned on demand by the matching Provide method; each must be set
	/// before its method runs on a target that lacks the named child.
	/// </summary>
	public ParticleSystem CrashSmoke;

	public ParticleSystem HardAttack;

	public ParticleSystem Poision;

	public ParticleSystem Stun;

	public ParticleSystem Acid;

	public ParticleSystem BuffFrom;

	public ParticleSystem BuffTo;

	public ParticleSystem Slow;

	public ParticleSystem IceExp;

	public ParticleSystem IceTail;

	public ParticleSystem LightTail;

	public ParticleSystem LightLine;

	public ParticleSystem LightExp;

	public ParticleSystem DarkTail;

	public ParticleSystem DarkExp;

	public ParticleSystem DarkEffect;

	public ParticleSystem WaterTail;

	public ParticleSystem WaterExp;

	public ParticleSystem FireTail;

	public ParticleSystem FireTailS;

	public ParticleSystem FireExp;

	public ParticleSystem LargeFireExp;
}
