/*
 * Fills in a status panel drawn by one SsSprite: the face picture, three equipment icons with
 * grade frames, a two-digit level, and hit tests on its parts. The instance methods wrap static
 * "Part" helpers that take any SsSprite, so another sprite with the same part names can be filled
 * the same way. The equipment and level setters end by calling SetForceStopUpdateAlwaysAtEndFrame
 * on MainSprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusFieldComponent : LocalMono
{
	protected override void OnStart()
	{
		base.OnStart();
		this.MainSprite.SetForceStopUpdateAlwaysAtEndFrame();
	}

	/// <summary>
	/// Tries the "ch_face" part first and falls back to "face". If neither part exists, the texture
	/// is dropped without error.
	/// </summary>
	public static void SetFaceTexturePart(SsSprite target, Texture tex)
	{
		SsPart part = target.GetPart("ch_face");
		if (part != null)
		{
			part.SetNewTexture(tex);
		}
		else
		{
			part = target.GetPart("face");
			if (part != null)
			{
				part.SetNewTexture(tex);
			}
		}
	}

	public void SetFaceTexture(Texture tex)
	{
		StatusFieldComponent.SetFaceTexturePart(this.MainSprite, tex);
	}

	/// <summary>
	/// tex and grades are read at indexes 0 to 2 in weapon, shield, accessory order. Frames change
	/// only when both the material and the grades are given, and a negative grade skips its frame.
	/// </summary>
	public static void SetEquipTexturesPart(SsSprite target, Texture[] tex, Material gradeBase, int[] grades)
	{
		if (gradeBase != null && grades != null)
		{
			ItemIconBaseManipulator.SetItemIconBase(target, gradeBase, "icon_base01", grades[0]);
			ItemIconBaseManipulator.SetItemIconBase(target, gradeBase, "icon_base02", grades[1]);
			ItemIconBaseManipulator.SetItemIconBase(target, gradeBase, "icon_base03", grades[2]);
		}
		target.GetPart("weapon").SetNewTextureIfNotNull(tex[0]);
		target.GetPart("shield").SetNewTextureIfNotNull(tex[1]);
		target.GetPart("accessory").SetNewTextureIfNotNull(tex[2]);
	}

	public static void ClearEquipTexturesPart(SsSprite target)
	{
		target.GetPart("weapon").SetNewTexture(null);
		target.GetPart("shield").SetNewTexture(null);
		target.GetPart("accessory").SetNewTexture(null);
	}

	public static void SetEquipTexturesPart(SsSprite target, Texture[] tex)
	{
		StatusFieldComponent.SetEquipTexturesPart(target, tex, null, null);
	}

	/// <summary>
	/// Unlike SetItemIconBase, this has no check for negative grades and keeps the parts' current
	/// material.
	/// </summary>
	public static void SetEquipWakuColorByGrade(SsSprite target, int[] grades)
	{
		target.SetPictAreaTemporaryForUnitRepeatX("icon_base01", 0, 0, 96, 96, grades[0]);
		target.SetPictAreaTemporaryForUnitRepeatX("icon_base02", 0, 0, 96, 96, grades[1]);
		target.SetPictAreaTemporaryForUnitRepeatX("icon_base03", 0, 0, 96, 96, grades[2]);
	}

	public static void SetEquipWakuColorByGrade(SsSprite target, int[] grades, Material mat)
	{
		// Each part gets its material before its picture area is set, the same order
		// SetItemIconBase uses.
		target.ChangeMaterialAndSetNewSize("icon_base01", mat);
		target.SetPictAreaTemporaryForUnitRepeatX("icon_base01", 0, 0, 96, 96, grades[0]);
		target.ChangeMaterialAndSetNewSize("icon_base02", mat);
		target.SetPictAreaTemporaryForUnitRepeatX("icon_base02", 0, 0, 96, 96, grades[1]);
		target.ChangeMaterialAndSetNewSize("icon_base03", mat);
		target.SetPictAreaTemporaryForUnitRepeatX("icon_base03", 0, 0, 96, 96, grades[2]);
	}

	public void SetEquipTextures(List<HSDItemActiveAttr>[] askills, Texture[] tex, int[] grades)
	{
		StatusFieldComponent.SetEquipTexturesPart(this.MainSprite, tex, this.ItemBaseMaterialForTexture, grades);
		// EffectLayer is optional, so panels without one still get their textures.
		if (this.EffectLayer != null)
		{
			this.EffectLayer.SetAttrInfoForStatus(askills);
		}
		this.MainSprite.SetForceStopUpdateAlwaysAtEndFrame();
	}

	public void SetLevel(int l)
	{
		StatusFieldComponent.SetLevelPart(this.MainSprite, l);
		this.MainSprite.SetForceStopUpdateAlwaysAtEndFrame();
	}

	/// <summary>
	/// Only the last two digits are shown, each picked by a 40-pixel x offset at y 576. For
	/// example, l = 123 gives num_10 an offset of 40 * (12 % 10) = 80 and num_1 an offset of 40 * 3
	/// = 120.
	/// </summary>
	public static void SetLevelPart(SsSprite ss, int l)
	{
		ss.SetPictAreaTemporary("num_10", 40 * (l / 10 % 10), 576);
		ss.SetPictAreaTemporary("num_1", 40 * (l % 10), 576);
	}

	public bool CheckPointForInputIcon(Vector3 arg)
	{
		return this.MainSprite.CheckPointForInput(arg, "ch_face");
	}

	public string CheckPointForEquipIcons(Vector3 arg)
	{
		// The result names whichever of the three equipment parts the point hits.
		return this.MainSprite.CheckPointForInputPartsName(arg, new string[]
		{
			"weapon",
			"shield",
			"accessory"
		});
	}

	public bool CheckPointForEquipButton(Vector3 arg)
	{
		return this.MainSprite.CheckPointForInput(arg, "bt_equip");
	}

	public SsSprite MainSprite;
	public Material ItemBaseMaterialForTexture;
	public SsItemStatsEffectLayer EffectLayer;
}
