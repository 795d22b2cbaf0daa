/*
 * Groups the main, weapon and shield sprite references for one character, with no logic.
 */
using UnityEngine;

public class SimpleCharaComponent : LocalMono
{
    public SsSprite CharMainSprite;
    public SsSprite WeaponSprite;
    public SsSprite ShieldSprite;

}
