/*
 * E010 variant whose attack fires three E015 feathers in the same frame, aimed at the main
 * character with horizontal offsets 0, +50 and -50 so they spread. Its OnRegisterPrefabs override
 * stores the id in its own static field and does not call the base, so E010's featherId is not set
 * by it.
 */
using System;

using UnityEngine;

using Random = UnityEngine.Random;

public class E015Script : E010Script
{
    #region static member variables

    static int e015featherId;

    #endregion static member variables

    #region implements SubDEGObjectOwner

    override public void OnRegisterPrefabs(int[] ids)
    {
        e015featherId = ids[0];
    }

    #endregion implements SubDEGObjectOwner

    #region override E010Script

    protected override void OnAttack()
    {
        if (IsLive == false)
            return;

        this.CreateBullet (e015featherId, (E015BulletScript e) => {
            e.transform.parent = theStage.SeaLevel;

            // Offset has to be assigned before SetStatus, because SetStatus reads it to compute
            // the direction.
            e.Offset = 0;

            e.SetStatus (theStage.MainChara.gameObject);
        });

        this.CreateBullet (e015featherId, (E015BulletScript e) => {
            e.transform.parent = theStage.SeaLevel;

            e.Offset = 50;

            e.SetStatus (theStage.MainChara.gameObject);
        });

        this.CreateBullet (e015featherId, (E015BulletScript e) => {
            e.transform.parent = theStage.SeaLevel;

            e.Offset = -50;

            e.SetStatus (theStage.MainChara.gameObject);
        });


    }

    #endregion override E010Script
}
