/*
 * Draws a debug page, but only while DebugGUIFlag is set, with a slider that chooses a game speed
 * divisor from 1 to 8. The exit button calls SetAllSpritesToStop(false) and hides the page again.
 */
using UnityEngine;

public class DebugGUI : MonoBehaviour {

  public bool DebugGUIFlag;
  private LocalUnityGUI gui;
  private Rect r;

  public int speedDen;
  
  private void Awake()
  {
    gui = new LocalUnityGUI();
    gui.OnExitButton = new System.Action(
      ()=>
      {
        StageDemoMaster.Master.SetAllSpritesToStop(false);
        DebugGUIFlag = false;
      });
    gui.OnCreatePage = new System.Action<int>(createPage);
    DebugGUIFlag = false;
    
    speedDen = 1;
  }
  private void createPage(int i)
  {
    // A single Rect is reused and reset before each control.
    r.Set(0f, 40f, 80f, 40f);
    GUI.Label(r, "Game Speed");
    r.Set(80f, 40f, 160f, 40f);
    // The float that the slider returns is truncated to an int, so speedDen keeps whole values
    // from 1 to 8, and the label shows it as "1/n".
    speedDen = (int)GUI.HorizontalSlider(r, speedDen, 1f, 8f);
    r.Set(240f, 40f, 80f, 40f);
    GUI.Label(r, string.Format("1/{0}", speedDen));
  }
  
  private void OnGUI()
  {
    if (!DebugGUIFlag) {
      return;
    }
    gui.InitLayout();
    gui.CreateHeader();
    gui.CreateCurrentPage();
  }
}
