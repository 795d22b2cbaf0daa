/*
 * Holds the sprites and materials for one character cell, and pauses the body, weapon and shield
 * sprite animations when the component starts.
 */
using UnityEngine;

public class CharaCellBase : LocalMono {
    public SsSprite CharaBody;
    public SsSprite Weapon;
    public SsSprite Shield;
    public Material BodyMaterial;
    public Material WeaponMaterial;
    public Material ShieldMaterial;

    protected override void OnStart() {
        base.OnStart();
        CharaBody.Pause();
        Weapon.Pause();
        Shield.Pause();
    }
}
