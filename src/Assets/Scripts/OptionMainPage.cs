using UnityEngine;

public class OptionMainPage:LocalMono
{
    //---使われるボタンたち
    public GameObject ButtonOption;
    /// <summary>
    /// Each page button is held as a plain GameObject that Unity serializes for editor assignment.
    /// </summary>
    public GameObject ButtonHelp;
    public GameObject ButtonCreateSaveData;
    public GameObject ButtonOshirase;
}
