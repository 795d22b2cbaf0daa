/*
 * Holds only five public button object references for the option page, with no behavior of its
 * own.
 */
using UnityEngine;
 
public class OptionSettingPage : LocalMono
{
    public GameObject ButtonModoru;
    public GameObject ButtonBGMOn;
    public GameObject ButtonBGMOff;
    public GameObject ButtonSEOn;
    public GameObject ButtonSEOff;

    public OptionSettingPage()
    {

    }
}
