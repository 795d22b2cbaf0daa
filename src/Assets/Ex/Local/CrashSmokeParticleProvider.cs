using UnityEngine;

/// <summary>
/// 敵が吹き飛んで地面に落ちたときの煙のパーティクル. ステージ(StageDemoMaster.CSPProvider)が持つが、
/// この版では煙はParticleMaster.ProvideSmokeParticleが出すので、呼ばれるメンバーは無い.
/// </summary>
public class CrashSmokeParticleProvider : LocalMono
{
}
