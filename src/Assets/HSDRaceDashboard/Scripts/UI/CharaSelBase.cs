/*
 * Forwards a touched cell index to CharaCellTouched, which starts as an empty action so it can be
 * invoked before anything is assigned; OnTouched returns early on every event except touch-down.
 */
using UnityEngine;
using System;

public class CharaSelBase : LocalMono {

    public Action<int> CharaCellTouched = (n) => { };
    public void SetCharaPage(MainGameData gd, int page) {
    }

    public void OnCharaCellTouched(int i) {
        CharaCellTouched(i);
    }

    public override void OnTouched(GameObject source, TouchProcessEvent tpe, int button) {
        base.OnTouched(source, tpe, button);
        if ( tpe != TouchProcessEvent.Down ) return;
    }
}
