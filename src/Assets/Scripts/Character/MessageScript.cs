/*
 * Shows one randomly chosen text label with its matching colour, moves it upward on each player
 * update and destroys it once it rises high enough. A message and a colour are picked only once,
 * in OnStart, which also switches the state to Display; the label does not move before that.
 */
using UnityEngine;

/* +100とかを表示（ほぼトレース用途） */
public class MessageScript : LocalMono
{
  /// <summary>
  /// Paired with colors by index, so both arrays must keep the same length and order.
  /// </summary>
  private string[] messages =
  {
    "+100 Gold",
    "+50 Exp",
    "Get Item",
    "Get Rare Item",
    "Level up",
    "+1 AP",
    "Get Treasure",
    "Gain Life",
    "Gain Attack",
    "Gain Deffence",
    "Chance up",
    "+5 SP",
  };

  /// <summary>
  /// Entry i colours messages[i].
  /// </summary>
  private Color[] colors =
  {
    new Color ( 1f, 1f, 1f, 1f ),/* 「White」 */
    new Color ( 1f, 0.25f, 0.25f, 1f ),/* 「Red」 */
    new Color ( 1f, 1f, 0.25f, 1f ),/* 「Yellow」 */
    new Color ( 1f, 0.25f, 1f, 1f ),/* 「Magenta」 */
    new Color ( 1f, 0.5f, 1f, 1f ),/* 「pink」 */
    new Color ( 1f, 0.5f, 0.25f, 1f ),/* 「Orange」 */
    new Color ( 1f, 0.25f, 0.5f, 1f ),/* 「Heavy red」 */
    new Color ( 1f, 0.5f, 0.5f, 1f ),/* 「Light red」 */
    new Color ( 0.75f, 1f, 0.25f, 1f ),/* 「Lime」 */
    new Color ( 0.75f, 0.25f, 1f, 1f ),/* 「Heavy magenta」 */
    new Color ( 0.75f, 1f, 1f, 1f ),/* 「Light blue」 */
    new Color ( 0.75f, 0.5f, 0.25f, 1f )/* 「Heavy orange」 */
  };

  private enum LocalState {
    None,
    Display
  }
  private LocalState state;
  protected override void OnStart() {
    base.OnStart();
    // The integer Random.Range excludes its upper bound, so i runs from 0 to messages.Length - 1
    // and is also a valid index into colors.
    int i = Random.Range(0, messages.Length);
    this.GetComponent<TextMesh>().text = messages[i];
    this.GetComponent<TextMesh>().color = colors[i];
    state = LocalState.Display;
  }

  protected override void OnPlayerUpdate() {
    base.OnPlayerUpdate();
    
    switch(state) {
    case LocalState.Display:
        transform.Translate(0f, 4f, 0f);
        
        /* 消えていった方が良いと判断したら、破棄 */
        if (transform.localPosition.y > 200f) {
          DestroyOnLateUpdate();
        }
        break;
    }
  }
}
