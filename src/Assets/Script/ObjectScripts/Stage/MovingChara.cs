/*
 * Data holders for a moving character. CharBaseTextures applies base textures to the body, weapon
 * and shield sprites. SpecialActionMotions holds special-action assets whose charge frames tactics
 * effects may override per character. EnemyTerritory gives each enemy a slot index and compacts
 * the slots when one is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CharBaseTextures
{
	public Texture2D CharImage;
	public Texture2D ShieldImage;
	public Texture2D WeaponImage;

	public void SetTextureToMovingChara(MovingChara target)
	{
		target.ThisSprite.SetTextureToAllMaterial(CharImage);
		target.WeaponSprite.SetTextureToAllMaterial(WeaponImage);
		target.ShieldSprite.SetTextureToAllMaterial(ShieldImage);
	}
}

[Serializable]
public class SpecialActionMotions
{
	public int SAId;
	public SAProcessBase SAProcess;

	public Texture2D IconImage;
	public SsAnimation CharFinish;
	public SsAnimation FinishEffect;
	public SsAnimation ShieldFinish;
	public SsAnimation WeaponFinish;
	public int FramesRequired;
	public bool SetReady{get;set;}

	public void SetAnimeAndTextures(SsSprite Char,SsSprite Weapon,SsSprite Shield,CharBaseTextures baseTextures)
	{
		LssProc.SetAnimeSafety(Char, CharFinish);
		Char.SetTextureToAllMaterial(baseTextures.CharImage);

		LssProc.SetAnimeSafety(Weapon, WeaponFinish);
		Weapon.SetTextureToAllMaterial(baseTextures.WeaponImage);

		LssProc.SetAnimeSafety(Shield, ShieldFinish);
		Shield.SetTextureToAllMaterial(baseTextures.ShieldImage);
	}

	public void Read(SAAssets sas,int charaId)
	{
		SAId = sas.SAId;
		IconImage = sas.IconImage;
		CharFinish = sas.CharFinish;
		FinishEffect = sas.FinishEffect;
		WeaponFinish = sas.WeaponFinish;
		ShieldFinish = sas.ShieldFinish;
		FramesRequired = sas.FramesRequired;

		// Must run after FramesRequired is copied, since the tactics override replaces that value.
		ChangeSAChargeTimeByTactics(charaId);
	}

	//SAのリチャージに関係する更新
	public void ChangeSAChargeTimeByTactics(int charaId)
	{
		CombatJudgement.TacticsEffectWorkSpace teWpace = CombatJudgement.TheTacticsEffect;

		//生成したいSA
		var newSA = SAImplement.CreateSAInstance(SAId);

		// A new SA instance is built only to read its order. Orders 2 and 3 take the per-chara
		// frame count when one exists; any other order keeps the asset value.
		if(newSA.GetSAOrder == 2)
		{
			if(!teWpace.ChangeChargeTimeSecondSA.ContainsKey(charaId)) return;

			FramesRequired = teWpace.ChangeChargeTimeSecondSA[charaId];
		}
		//３番目のSA
		else if(newSA.GetSAOrder == 3)
		{
			if(!teWpace.ChangeChargeTimeThirdSA.ContainsKey(charaId)) return;

			FramesRequired = teWpace.ChangeChargeTimeThirdSA[charaId];
		}
	}
}

public class EnemyTerritory
{
    private Dictionary<EnemyScript, int> cache;
    private List<EnemyScript> alignment;

    public EnemyTerritory()
    {
        cache = new Dictionary<EnemyScript, int>();
        alignment = new List<EnemyScript>();
    }

    public int OccupyTerritory(EnemyScript es)
    {
        // A known enemy gets its existing slot back. A new one is appended and gets the next
        // index, so the third new enemy gets 2.
        if (cache.ContainsKey(es)) return cache[es];

        var ret = alignment.Count;
        alignment.Add(es);
		cache[es] = ret;
        return ret;
    }

	public void RemoveTerritory(EnemyScript es)
	{
		if(!cache.ContainsKey(es)) return;

		int idx = cache[es];
		cache.Remove(es);
		// Removal shifts later entries left, so their cached indices are decremented to keep
		// matching list positions; removing slot 1 from [a,b,c] leaves c at 1.
		alignment.RemoveAt(idx);

		for(int i = idx; i < alignment.Count; i++) {
			EnemyScript e = alignment[i];
			cache[e]--;
		}
	}
}
