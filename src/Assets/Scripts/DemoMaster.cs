/*
 * Pool stress demo. Every third player update it spawns three pooled DemoSprite objects, one near
 * each of three points. These points are (160,160) rotated by 120°, 240° and 0°, each jittered up
 * to 16 units in a random direction. The running total is shown in logPool. The pool and effect
 * animations are published through statics for DemoSprite to use.
 */
using UnityEngine;
using System;

public class DemoMaster : LocalMono
{
  private static LocalUnityGameObjectPool poolRef;
  private static SsAnimation[] animeRef;

  public LocalUnityGameObjectPool Pool;
  public TextMesh logPool;

  Vector2[] initPoses;
  public SsAnimation[] DemoAnimes;
  public SsAnimation[] EffectAnimes;

  static public LocalUnityGameObjectPool ThisPool
  {
    get { return poolRef; }
  }

  static public SsAnimation GetAnime(int idx)
  {
    return animeRef[idx];
  }

  int i = 0;
  public static int total = 0;

  protected override void OnAwake()
  {
    base.OnAwake();
    poolRef = Pool;
    animeRef = EffectAnimes;
    total = 0;
    Vector2 p0 = Quaternion.Euler(0, 0, 120) * (Vector2.one * 160), p1 = Quaternion.Euler(0, 0, 240) * (Vector2.one * 160), p2 = Quaternion.Euler(0, 0, 0) * (Vector2.one * 160);
    initPoses = new[] { p0, p1, p2 };
    Application.targetFrameRate = 60;
  }
  protected override void OnPlayerUpdate()
  {
    base.OnPlayerUpdate();

    if (i % 3 == 0)
    {
      for (int j = 0; j < 3; j++)
      {
        Pool.InstantiatePooledGameObject<DemoSprite>(0, (s) =>
        {
          Vector2 p0 = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)) * (Vector2.one * UnityEngine.Random.Range(0f, 16f));
          s.gameObject.transform.localPosition = p0 + initPoses[j];
          // The int Range excludes 4, so one of the first four DemoAnimes is chosen.
          s.sprite.Animation = DemoAnimes[UnityEngine.Random.Range(0, 4)];
        });
        // DemoSprite also adds one for each effect it spawns and subtracts 2 when it leaves.
        total++;
      }
    }
    i++;
    logPool.text = total.ToString();
  }
}
