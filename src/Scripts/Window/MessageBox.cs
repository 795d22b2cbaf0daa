/*
 * Holds Inspector references to a dialog's base sprite, its OK button and its text.
 */
using UnityEngine;

public class MessageBox : LocalMono {
  public SsSprite Base;
  public MenuButton OKButton;
  public TextMesh MessageText;

}
