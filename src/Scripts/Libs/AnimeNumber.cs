/*
 * Holds a vector that moves by Diff on each OnUpdate call.
 */
using UnityEngine;

public struct AnimeNumber {
  public Vector3 CurrentValue; 
  public Vector3 Diff;
  
  public void OnUpdate() {
    CurrentValue += Diff;
  }
}
