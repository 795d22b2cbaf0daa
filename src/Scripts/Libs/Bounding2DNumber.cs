/*
 * Wraps an AccelNumber and, after each frame step, asks JudgeBound whether to bounce, letting
 * OnBound change the position and speed; both are replaceable delegates. SetParameters must be
 * called before OnFrame or CurrentValue, since it creates the AccelNumber.
 */
using System;
using UnityEngine;

/// <summary>
/// X,Y平面内を跳ね回る等速運動の処理
/// 
/// XY平面に対し、Z方向へ向かう重力を受けて跳ね回る処理を実装します。
/// </summary>
public class Bounding2DNumber {
  /// <summary>
  /// 判定つきの加速度位置情報
  /// </summary>
  private AccelNumber position;

  public Action<AccelNumber> OnBound; // 画面内で跳ね返るとき、挙動を変更したいならここにアクションを記録します。
  public Func<AccelNumber, bool> JudgeBound;
  public bool IsBound;

  public Bounding2DNumber() {
    this.OnBound = defaultBound;
    this.JudgeBound = defaultJudgeBound;
    this.IsBound = true;
  }
  
  protected AccelNumber currentPosition {
    get { return position; }
  }
  
  
  /// <summary>
  /// X、Y平面で跳ね返るための処理。
  /// XY平面に対してY方向に跳ね返すように実装されている。
  /// </summary>
  private static void defaultBound(AccelNumber position) {
    // Negates the y speed and mirrors y about zero, so a point stepped to y -3 with speed (1, -2,
    // 0) becomes y 3 with speed (1, 2, 0).
    var curr = position.CurrentSpeed;
    position.SetSpeed(
        curr.x,
        -curr.y,
        curr.z);
    
    var n = position.CurrentValue;
    position.SetPosition(
        n.x,
        -n.y,
        n.z);
  }
  /// <summary>
  /// X、Y平面で跳ね返るための判定式。
  /// XY平面の背面に対してマイナスの値の場合に跳ね返す。
  /// </summary>
  private static bool defaultJudgeBound(AccelNumber an) {
    if (an.CurrentValue.y < 0) {
      return true;
    } else {
      return false;
    }
  }

  public Vector3 CurrentValue {
    get { return position.CurrentValue; }
  }
  
  public float CurrentSpeedAngle {
    get {
      return position.GetSpeedAngle();
    }
  }

  public virtual void SetParameters(Vector3 initPos, Vector3 initSpeed, Vector3 gravity) {
    this.position = new AccelNumber(initPos, initSpeed, gravity);
  }
  
  /// <summary>
  /// 状態の更新
  /// </summary>
  public virtual void OnFrame() {
    position.Frame();
    // With IsBound off, the step still runs but no bounce is checked.
    if (!IsBound) {
      return;
    }
    
    if (JudgeBound(position)) {
      OnBound(position);
    }
  }
}
