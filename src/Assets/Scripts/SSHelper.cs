/*
 * Drives an SsSprite with random values: the gauge scale-X keys start at 15 and are re-randomised
 * from 0 to 33 on each player update, and a random "num" picture column is chosen at start and on
 * each update.
 */
using System;
using UnityEngine;

public class SSHelper : LocalMono
{
    public SsSprite ThisSsS;

    protected override void OnReset()
    {
        base.OnReset();
        ThisSsS = GetComponent<SsSprite>();
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        var p = ThisSsS.GetPart("gauge");

        int i;
        for (i = 0; i < p._res.ScaleXValues.Length; i++) {
            ThisSsS.SetScaleXTemporary("gauge", i, UnityEngine.Random.value * 33f);
        }

        // Random.value lies in 0–1, so the digit truncates to 0–9 (10 only at exactly 1). For
        // example, 0.37 gives 3, so the area spans x 48–64 and y 552–576.
        int textIndex = 16 * (int)(UnityEngine.Random.value * 10f);
        ThisSsS.SetPictAreaTemporary("num", textIndex, 552, textIndex + 16, 576);
    }

    protected override void OnStart()
    {
        base.OnStart();
        var p = ThisSsS.GetPart("gauge");

        int i;
        for (i = 0; i < p._res.ScaleXValues.Length; i++)
        {
            p._res.SetScaleXTemporary(ThisSsS, i, 15f);
        }

        int textIndex = 16 * (int)(UnityEngine.Random.value * 10f);
        ThisSsS.SetPictAreaTemporary("num", textIndex, 552, textIndex + 16, 576);
    }
}
