/*
 * Extends Bounding2DNumber with bounces off a base height that lose energy by a rebound factor
 * until the body comes to rest. The constructor swaps in its own judge and bounce delegates, and
 * IsMoving gates every frame, check and bounce. Once the speed after a bounce is small, the body
 * is pinned at the base height, IsMoving turns off and OnMoveStoped fires; setting parameters
 * again restarts motion.
 */
using UnityEngine;

using System;
using Debug=UnityEngine.Debug;

/// <summary>
/// X,Y平面内を跳ね回る等速運動の処理（重力加速度がある場合）
/// 
/// XY平面に対し、Z方向へ向かう重力を受けて跳ね回る処理を実装します。
/// </summary>
public class ReboundGravity2DNumber : Bounding2DNumber {
  private float rebound;
  private float reboundHeight;
  
  public bool IsMoving;
  
  public Action OnMoveStoped;

  /// <summary>
  /// 反発係数、基準高度を引数に生成。
  /// </summary>
  /// <param name="reCo">反発係数</param>
  /// <param name="reHe">基準高度</param>
  public ReboundGravity2DNumber(float reCo, float reHe) {
    this.OnMoveStoped = () => {};
    this.rebound = reCo;
    this.reboundHeight = reHe;
    // These replace the base defaults, which the base constructor assigns first.
    this.OnBound = this.defaultBound;
    this.JudgeBound = this.defaultJudgeBound;
    IsMoving = true;
  }
  
  /// <summary>
  /// ずっと同じ値のVector型のプロパティを作る
  /// </summary>
  public static Vector3 defaultGravity = new Vector3(0, -1, 0);
  
  /// <summary>
  /// リバウンド高さを設定する
  /// </summary>
  public void SetReboundHeight(float rh) {
    this.reboundHeight = rh;
  }
  
  public void SetReboundCo(float s) {
    this.rebound = s;
  }
  
  public override void OnFrame() {
    if (!IsMoving) {
      return;
    }
    base.OnFrame();
  }

  public void SetParameters(Vector3 initPos, Vector3 initSpeed) {
    SetParameters(initPos, initSpeed, defaultGravity);
  }

  public override void SetParameters(Vector3 initPos, Vector3 initSpeed, Vector3 gravity) {
    base.SetParameters(initPos, initSpeed, gravity);
    IsMoving = true;
  }
  
  /// <summary>
  /// 仮想重力のある環境下で動作するメソッド
  /// </summary>
  private void defaultBound(AccelNumber position) {
    if (!IsMoving) {
      return;
    }
    
    var curr = position.CurrentSpeed;
    
    position.SetSpeed(
        curr.x * this.rebound,
        - curr.y * this.rebound,
        curr.z);
    
    // A squared speed under 4 means a speed below 2. With rebound 0.5, (2, -6, 0) becomes (1, 3,
    // 0) at 10, so it bounces again; a later (1, -2, 0) becomes (0.5, 1, 0) at 1.25, and the body
    // stops.
    if (position.CurrentSpeed.sqrMagnitude < 4) {
      // 止まる方法
      position.SetSpeed(0, 0, 0);
      var n = position.CurrentValue;
      position.SetPosition(
          n.x,
          this.reboundHeight,
          n.z);
      
      IsMoving = false;
      
      OnMoveStoped();
    } else {
      var n = position.CurrentValue;
      // Mirrors y about the base height: height 5 and y 3 give 7.
      position.SetPosition(
          n.x,
          - n.y + this.reboundHeight * 2,
          n.z);
    }
  }
  
  public void SetHeightToGround() {
    Vector3 n = currentPosition.CurrentValue;
    currentPosition.SetPosition(
        n.x,
        this.reboundHeight,
        n.z);
  }
  
  /// <summary>
  /// 仮想重力環境の判定。
  /// Y軸負の方向を向いているときで、なおかつ指定された基準高度に届いているならばtrueを返します。
  /// </summary>
  private bool defaultJudgeBound(AccelNumber an) {
    if (!IsMoving) {
      return false;
    }
    
    // A body moving upward never bounces; when moving down, it bounces once below the base height
    // or within 2 of it.
    Vector3 curr = currentPosition.CurrentSpeed;
    if (curr.y > 0 ) {
      return false;
    }
    
    Vector3 next = an.CurrentValue;
    // 0.25sの汚い誤魔化しにより、低いフレームでは拾えない時がある
    return next.y < this.reboundHeight || Mathf.Abs(CurrentValue.y - this.reboundHeight) < 2;
  }
}
