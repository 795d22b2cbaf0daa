/*
 * Pooled demo sprite that moves a fixed random step of length 3·√2 on each update. It shows one of
 * 60 texture cells, and on start it spawns an EffectSprite from pool slot 1 at a random position.
 * That effect releases itself when its single play ends.
 */
using UnityEngine;
using System;

public class DemoSprite : LocalMonoPooled
{
  public SsSprite sprite;
  protected override bool startOnRestart { get { return true; } }
  protected override void OnReset()
  {
    base.OnReset();
    sprite = GetComponent<SsSprite>();
  }
  protected override void OnStart()
  {
    base.OnStart();
    step = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)) * (Vector2.one * 3);
    int r = UnityEngine.Random.Range(0, 60);
    // A cell grid 16 wide of 48×64 cells; for example, r=37 gives column 5, row 2, so the offset
    // is (240,128).
    sprite.SetTextureOffset((r % 16) * 48, (r / 16) * 64);
    DemoMaster.ThisPool.InstantiatePooledGameObject<EffectSprite>(1, (s) =>
    {
      s.sprite.AnimationFinished = (sp) => { s.ReleaseOnLastUpdate(); };

      s.gameObject.transform.localPosition = new Vector3(UnityEngine.Random.Range(-320f, 320f), UnityEngine.Random.Range(-480f, 480f), -500);
      s.sprite.PlayCount = 1;
      s.sprite.AnimFrame = s.sprite.StartFrame;
      // The int Range excludes 3, so one of the first three effect animations is chosen.
      s.sprite.Animation = DemoMaster.GetAnime(UnityEngine.Random.Range(0, 3));
      s.sprite.SetTextureOffset(0, 0);
      s.sprite.Play();
    });
    DemoMaster.total++;
  }

  public void FixPos()
  {
  }

  Vector3 step;

  protected override void OnPlayerUpdate()
  {
    base.OnPlayerUpdate();
    transform.Translate(step);
    // 240000 is the squared limit, so release happens beyond about 490 units from the origin; 2 is
    // taken off, one for this sprite and one for its effect.
    if (transform.localPosition.sqrMagnitude > 240000f)
    {
      DemoMaster.total -= 2;
      ReleaseOnLastUpdate();
    }
  }
}

/// <summary>
/// Pooled holder that caches its SsSprite on reset.
/// </summary>
public class EffectSprite : LocalMonoPooled
{
  public SsSprite sprite;

  protected override void OnReset()
  {
    base.OnReset();
    sprite = GetComponent<SsSprite>();
  }

}
