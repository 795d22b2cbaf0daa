using UnityEngine;

/// <summary>
/// 敵を倒したときのコインのパーティクルを敵ごとに用意する (ParticleMasterと同じく敵の子に置いて使いまわす)
/// </summary>
public class CoinParticleProvider : LocalMono
{
	public const string CoinParticleName = "CoinParticle";

	public ParticleSystem CoinParticle;

	public CoinParticleController ProvideParticle(EnemyScript target)
	{
		ParticleControllerBase found;
		if (target.ParticleList.TryGetValue(CoinParticleName, out found) && found is CoinParticleController)
		{
			return (CoinParticleController)found;
		}

		CoinParticleController controller = new CoinParticleController();
		Transform transform = target.transform.Find(CoinParticleName);
		if (transform != null)
		{
			controller.MainParticle = transform.gameObject.GetComponent<ParticleSystem>();
		}
		else
		{
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate(CoinParticle) as ParticleSystem;
			particleSystem.gameObject.name = CoinParticleName;
			particleSystem.SetActive(false);
			particleSystem.transform.parent = target.transform;
			particleSystem.transform.localPosition = Vector3.zero;
			particleSystem.SetActive(true);
			controller.MainParticle = particleSystem;
		}
		target.ParticleList[CoinParticleName] = controller;
		return controller;
	}
}

/// <summary>
/// コインのパーティクル: 落としたコインの数だけ出す
/// </summary>
public class CoinParticleController : ParticleControllerBase
{
	public int LastAmount { get; private set; }

	public override void PlayMainParticle()
	{
		PlayCoin(1);
	}

	public void PlayCoin(int amount)
	{
		if (amount <= 0)
		{
			return;
		}
		LastAmount = amount;
		this.MainParticle.maxParticles = amount;
		this.MainParticle.Clear();
		this.MainParticle.SetActive(true);
		this.MainParticle.Play();
	}
}
