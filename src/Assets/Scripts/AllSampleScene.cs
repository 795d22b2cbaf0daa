/*
 * Caps the frame rate at 60 on awake and logs once at start.
 */
using UnityEngine;

public class AllSampleScene : LocalMono
{

  protected override void OnAwake()
  {
    base.OnAwake();
    Application.targetFrameRate = 60;
  }
  protected override void OnStart()
  {
    base.OnStart();
    UnityEngine.Debug.Log("Start!");
  }
}
