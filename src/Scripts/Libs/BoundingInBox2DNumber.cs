/*
 * Moves a 2D point at constant speed each frame and reflects it off all four edges of BoxInfo,
 * flipping the matching speed component.
 */
using UnityEngine;

public class BoundingInBox2DNumber {
  public Rect BoxInfo;
  public Vector2 InitPos;
  public Vector2 CurrentPos;
  public Vector2 Speed;
  
  public BoundingInBox2DNumber(Rect box, Vector2 init, Vector2 spd) {
    BoxInfo = box;
    InitPos = init;
    CurrentPos = init;
    Speed = spd;
  }

  public void OnFrame() {
    Vector2 UpdateThisFrame = CurrentPos + Speed;
    
    if (Speed.x > 0) {
      if (UpdateThisFrame.x >= BoxInfo.xMax) {
        Speed.x = - Speed.x;
        // Mirrors the overshoot about the edge: with xMax 10, x 8 and speed 4 the step gives 12,
        // which is reflected to 8 with speed -4; a zero speed component never bounces.
        UpdateThisFrame.x = BoxInfo.xMax * 2 - UpdateThisFrame.x;
      }
    } else if (Speed.x < 0) {
      if (UpdateThisFrame.x <= BoxInfo.xMin) {
        Speed.x = - Speed.x;
        UpdateThisFrame.x = BoxInfo.xMin * 2 - UpdateThisFrame.x;
      }
    }
    
    if (Speed.y > 0) {
      if (UpdateThisFrame.y >= BoxInfo.yMax) {
        Speed.y = - Speed.y;
        UpdateThisFrame.y = BoxInfo.yMax * 2 - UpdateThisFrame.y;
      }
    } else if (Speed.y < 0) {
      if (UpdateThisFrame.y <= BoxInfo.yMin) {
        Speed.y = - Speed.y;
        UpdateThisFrame.y = BoxInfo.yMin * 2 - UpdateThisFrame.y;
      }
    }

    CurrentPos = UpdateThisFrame;
  }
}
