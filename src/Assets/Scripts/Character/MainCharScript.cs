/*
 * Moves the character along its own x axis by Speed on each player update, then places the main
 * camera at a fixed offset from the character's new position.
 */
using UnityEngine;

public class MainCharScript : LocalMono {
  private static Vector3 cameraOffset = new Vector3(40f, 0f, 0f);
  /* カメラの位置変更用のオフセット値 */

  public float Speed {get; set;}
  
  protected override void OnAwake()
  {
    base.OnAwake();
    Speed = 16f;
  }
  protected override void OnPlayerUpdate() {
    base.OnPlayerUpdate();
    
    // With no Space argument, Translate moves along the object's own axes, so with the default
    // Speed this is 16 units per update.
    transform.Translate(Speed, 0f, 0f);
    Camera.main.transform.localPosition = this.transform.localPosition + cameraOffset;
  }
}
