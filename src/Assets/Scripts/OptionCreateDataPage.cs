using UnityEngine;

public class OptionCreateDataPage : LocalMono
{
    /// <summary>
    /// Public, so Unity serializes these fields and they can be assigned in the editor.
    /// </summary>
    public GameObject ButtonModoru;
    public GameObject ButtonSakusei;
    public GameObject ButtonMail;
}
