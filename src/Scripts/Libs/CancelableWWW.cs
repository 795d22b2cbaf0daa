/*
 * Runs a WWW request and a watcher coroutine. isDone becomes true when the request finishes or
 * CancelFlag is set, and setting the flag does not stop the request itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CancelableWWW {
  private WWW www;
  public bool isDone;
  public bool CancelFlag;
  
  public CancelableWWW(WWW w) {
    this.www = w;
    this.isDone = false;
    this.CancelFlag = false;
  }
  
  public void StartCoRoutine(MonoBehaviour forCo) {
    forCo.StartCoroutine(proc());
    forCo.StartCoroutine(watcher());
  }
  
  private IEnumerator proc() {
    yield return www;
  }

  private IEnumerator watcher() {
    do {
      yield return null;
      if (CancelFlag) {
        break;
      }
    } while (!www.isDone);
    
    isDone = true;
  }
}
