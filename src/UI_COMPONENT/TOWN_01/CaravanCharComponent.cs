/*
 * Holds a caravan member's character, weapon and shield sprites and sets one texture on every
 * material of each.
 */
using UnityEngine;

public class CaravanCharComponent : LocalMono {
	public SsSprite MainChara;
	public SsSprite Weapon;
	public SsSprite Shield;
	public ParticleSystem PSHealingAnimation;


	public void SetTextures(UnityEngine.Texture main_tex, UnityEngine.Texture texture, UnityEngine.Texture texture2) {
		MainChara.SetTextureToAllMaterial(main_tex);
		Weapon.SetTextureToAllMaterial(texture);
		Shield.SetTextureToAllMaterial(texture2);
	}
}
