/*
 * Moves a 2D point by a constant speed each frame and, while BoundEnabled, reflects its y off Ceil
 * and Floor, calling the matching callback; x is never bounded.
 */
using System;
using UnityEngine;

public class Bounding2DCeilFloorNumber {
  public float Ceil;
  public float Floor;
  public Vector2 InitPos;
  public Vector2 CurrentPos;
  public Vector2 Speed;
  public bool BoundEnabled;
  public Action<Bounding2DCeilFloorNumber> OnBoundedCeil = s => {};
  public Action<Bounding2DCeilFloorNumber> OnBoundedFloor = s => {};  

  public Bounding2DCeilFloorNumber(float ceil, float floor, Vector2 init, Vector2 spd) {
    Ceil = ceil;
    Floor = floor;
    InitPos = init;
    CurrentPos = init;
    Speed = spd;
    BoundEnabled = true;
  }

  public void OnFrame() {
    Vector2 UpdateThisFrame = CurrentPos + Speed;
    
    if (BoundEnabled) {
      if (Speed.y > 0) {
        if (UpdateThisFrame.y >= Ceil) {
          Speed.y = - Speed.y;
          // Mirrors the overshoot about the ceiling: with Ceil 10, y 9 and speed 3 the step gives
          // 12, which is reflected to 8 with speed -3.
          UpdateThisFrame.y = Ceil * 2 - UpdateThisFrame.y;
          OnBoundedCeil(this);
        }
      } else if (Speed.y < 0) {
        if (UpdateThisFrame.y <= Floor) {
          Speed.y = - Speed.y;
          UpdateThisFrame.y = Floor * 2 - UpdateThisFrame.y;
          OnBoundedFloor(this);
        }
      }
    }
    CurrentPos = UpdateThisFrame;
  }
}
