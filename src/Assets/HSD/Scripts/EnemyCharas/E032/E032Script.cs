/*
 * Trap-setting enemy. When the main character comes within 500, it casts three to five web
 * bullets, each shifted by a random x between -282 and -122 with its local y forced to 0. It then
 * waits 330 frames and casts again, whatever the distance. The web prefab id is static and shared
 * by every instance.
 */
using System;

using UnityEngine;

using Random = UnityEngine.Random;

public class E032Script : EnemyScript, SubDEGObjectOwner
{
    #region defines

    enum E032State
    {
        None = 0,
        Waiting,
        CastSpell,
        Recharing
    }

    #endregion defines
    #region public member variables

    public SsAnimation Action1Animation;
	public SsAnimation Action2Animation;
	public SsAnimation Action3Animation;

    // 弾Prefab
    public GameObject PrefabForWeb;

    /// <summary>
    /// Filled by OnRegisterPrefabs from the single-entry array GetSubObjects returns.
    /// </summary>
    static int webId;
    #endregion public member variables

    #region member variables

    E032State eState;

    // トラップを張ってからの経過時間
    int rechargeing;

    #endregion member variables

    #region implements SubDEGObjectOwner

    public GameObject[] GetSubObjects ()
    {
        return new GameObject[] { PrefabForWeb };
    }

    public void OnRegisterPrefabs (int[] ids)
    {
        webId = ids[0];
    }

    #endregion implements SubDEGObjectOwner

    #region member methods

    protected override void OnStart ()
    {
        base.OnStart ();

        eState = E032State.Waiting;
    }

    protected override void StandingFrame ()
    {
        float distance = GetDistanceToChar ();

        var s = eState;
        switch (s)
        {
            case E032State.Waiting:
                if (distance < 500f)
                {
                    eState = E032State.CastSpell;
                }
                break;
            case E032State.CastSpell:
            {
                    if (IsLive)
                    {
                        // The integer Random.Range excludes 6, so the count is 3, 4 or 5.
                        int count = UnityEngine.Random.Range(3, 6);

                        for (int i = 0; i < count; i++ )
                        {
                            this.CreateBullet<E032BulletScript> (webId, (E032BulletScript e) =>
                            {
                                Ext.Move2D(e, UnityEngine.Random.Range(-282f, -122f), 0);
                                // After the random move, the web's local y is forced to 0.
                                e.transform.localPosition = new Vector2(e.transform.localPosition.x, 0);

                            });
                        }
                    }

                // The recharge starts even if the enemy is dead and no webs were cast.
                rechargeing = 0;
                eState = E032State.Recharing;

                break;
            }
        case E032State.Recharing:
                rechargeing++;
                // After 330 frames the enemy casts directly and does not go back to Waiting.
                if (rechargeing >= 330)
                {
                    eState = E032State.CastSpell;
                    rechargeing = 0;
                }
                break;
        }
    }

    #endregion member methods
}
