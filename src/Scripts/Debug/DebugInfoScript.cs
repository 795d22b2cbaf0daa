/*
 * Registers as a frame action with priority 7, and in OnStart it clears a counter, makes an empty
 * text buffer and records the UTC start time; OnFrame does nothing yet.
 */
using UnityEngine;

public class DebugInfoScript : LocalMono, FrameAction {
  
  public MovingChara MainChara;
  public TextMesh Output;

  private int f;
  
  private System.Text.StringBuilder buffer;
  private System.DateTime start;

  protected override void OnStart() {
    base.OnStart();
    f = 0;
    buffer = new System.Text.StringBuilder();
    start = System.DateTime.UtcNow;
  }
  public void OnFrame()
  {

  }

  public int Priority
  {
    get
    {
      return 7;
    }
  }


}
