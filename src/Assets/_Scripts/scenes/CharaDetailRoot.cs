/*
 * Detail panel for one character: name, level and experience, status values, equipment icons,
 * standing image and up to eight passive skill icons. The scene fills it through the Set methods.
 * FadeIn then plays all parts forward and, when CharaMain's animation ends, opens the panel for
 * input. Tapping a passive icon locks input, passes the mapped skill id to PassiveDetail, and
 * reopens the panel after the icon blinks. Textures from asset bundles are registered with
 * ABResultBuffer and released when FadeOut's animation ends.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class CharaDetailRoot : LocalMono
{
	public TextMesh CharaName;

	public SsSprite ResultNameIn;
	public SsSprite ResultAbility;
	public SsSprite Lv;
	public SsSprite Exp;
	public SsSprite Icon8;
	public PassiveSkillRootComponent PassiveDetail;

	private HSDLocalScene scene;

	public SsSprite ButtonLevelUp;

	public SsSprite CharaMain;
	public SsSprite CloseButton;

	public LocalSinglePolygon Equip1;
	public LocalSinglePolygon Equip2;
	public LocalSinglePolygon Equip3;

	public LocalSinglePolygon EquipBase1;
	public LocalSinglePolygon EquipBase2;
	public LocalSinglePolygon EquipBase3;

	/// <summary>
	/// Opened means the panel accepts taps on its passive icons; None blocks them during fades and
	/// blinks.
	/// </summary>
	private enum LocalState
	{
		None,
		Opened
	}

	private LocalState state;

	/// <summary>
	/// Maps an icon slot from 0 to 7 to a passive skill id. Every slot that can be tapped needs an
	/// entry, because a missing key throws on lookup.
	/// </summary>
	public Dictionary<int, int> skillIdDic = new Dictionary<int, int>();

	public bool CloseButtonCheck(Vector3 pos)
	{
		return CloseButton.CheckPointForInput(pos);
	}

	public void SetParentScene(HSDLocalScene s)
	{
		scene = s;
		PassiveDetail.SetParentScene(s);
	}

	public bool MouseProc(Vector3 v)
	{
		// 開いている間だけ反応.
		if (state != LocalState.Opened) {
			return false;
		}

		// Icon part names are one-based, so a tap on "part 3" selects slot 2.
		if (Icon8.CheckPointForInput(v, "part 1")) {
			state = LocalState.None;
			selectedPassiveSkill(0);
			return true;

		} else if (Icon8.CheckPointForInput(v, "part 2")) {
			state = LocalState.None;
			selectedPassiveSkill(1);
			return true;
		} else if (Icon8.CheckPointForInput(v, "part 3")) {
			state = LocalState.None;
			selectedPassiveSkill(2);
			return true;
		} else if (Icon8.CheckPointForInput(v, "part 4")) {
			state = LocalState.None;
			selectedPassiveSkill(3);
			return true;
		} else if (Icon8.CheckPointForInput(v, "part 5")) {
			state = LocalState.None;
			selectedPassiveSkill(4);
			return true;
		} else if (Icon8.CheckPointForInput(v, "part 6")) {
			state = LocalState.None;
			selectedPassiveSkill(5);
			return true;
		} else if (Icon8.CheckPointForInput(v, "part 7")) {
			state = LocalState.None;
			selectedPassiveSkill(6);
			return true;
		} else if (Icon8.CheckPointForInput(v, "part 8")) {
			state = LocalState.None;
			selectedPassiveSkill(7);
			return true;
		}
		return false;
	}

	private void selectedPassiveSkill(int i)
	{
		// The state was set to None before this call and returns to Opened only when the blink
		// ends, so a second tap cannot start another selection in the meantime.
		PassiveDetail.SelectedPassiveSkill = skillIdDic[i];
		LssProc.BlinkSprite(Icon8, this, string.Format("part {0}", i + 1), false, () => {
			state = LocalState.Opened;
		});
	}

	/// <summary>
	/// For no = 0 the icon goes to "part 1". A negative alphaIndex draws it at 0.6 alpha, and any
	/// other value draws it fully opaque.
	/// </summary>
	public void SetPassiveIcon(int no, int skillId, int alphaIndex)
	{
		var iconPath = PassiveSkillIcons.GetIconPath(skillId); // アイコンパス
		int num = no + 1;
		var partname = string.Format("part {0}", num); // パーツ名
		if (alphaIndex < 0) {
			// 透過
			Icon8.GetPart(string.Format("part {0}", num)).ForceAlpha(0.6f);
		} else {
			// 透過なし
			Icon8.GetPart(string.Format("part {0}", num)).ForceAlpha(1f);
		}

		Icon8.SetNewTexture(partname, Resources.Load<Texture2D>(iconPath));
	}

	public void FadeIn(Action animationFinished)
	{
		LssProc.SetGameObjectActive(ButtonLevelUp, false);

		// Completion and unlocking follow only the end of CharaMain's animation; the other parts
		// get no callback.
		CharaMain.AnimationFinished = (sss) => {
			animationFinished();
			state = LocalState.Opened;
		};

		LssProc.PlayForward(ResultNameIn, ResultAbility, Lv, Exp, Icon8, CharaMain, CloseButton);
	}

	public void FadeOut(Action animationFinished)
	{
		CharaMain.AnimationFinished = (sss) => {
			// Releases the textures registered by SetEquipTextures and SetCharaTexture before the
			// caller hides the panel.
			ABResultBuffer.Release();
			animationFinished();
		};

		LssProc.PlayReverse(ResultNameIn, ResultAbility, Lv, Exp, Icon8, CharaMain, CloseButton);
	}

	public void SetLvExp(int level, int totalExp, int beforeExp, int nextExp)
	{
		// Experience is shown relative to beforeExp. For example, totalExp 1200, beforeExp 1000
		// and nextExp 1500 display 200 of 500. At 49999 or more above beforeExp, the display is
		// instead fixed at level 40, 49999 of 50000 and a 0.99 gauge.
		int num = totalExp - beforeExp;
		
		if (num >= 49999) {
			LvExpComponent.SetLvNumberProc(Lv, 40);
			LvExpComponent.SetExpNumberProc(Exp, 49999, 50000);
			LvExpComponent.ForceSetExpGauge(Exp, 0.99f);
		} else {
			int requiredExpPoint = nextExp - beforeExp;
			LvExpComponent.SetLvNumberProc(Lv, level);
			LvExpComponent.SetExpNumberProc(Exp, num, requiredExpPoint);
			LvExpComponent.SetExpGauge(Exp, totalExp, beforeExp, nextExp);
		}
	}

	public void SetStatusValues(CharactorMaster.CharLevelUpTableEntry current)
	{
		ResultAbilityRoot.SetMaxHPProc(ResultAbility, current.MaxHP);
		ResultAbilityRoot.SetAttackProc(ResultAbility, current.BaseStrength);
		ResultAbilityRoot.SetDefenceProc(ResultAbility, current.BaseDefence);

		ResultAbilityRoot.SetPlusSignVisibleProc(ResultAbility, false);
	}

	public void SetInfo(CharaPersonalMaster.PersonalEntry pinfo)
	{
		CharaName.text = pinfo.CharaName;
	}

	public void HideEquipTextures()
	{
		Equip1.SetGameObjectActive(false);
		Equip2.SetGameObjectActive(false);
		Equip3.SetGameObjectActive(false);

		EquipBase1.SetGameObjectActive(false);
		EquipBase2.SetGameObjectActive(false);
		EquipBase3.SetGameObjectActive(false);
	}

	/// <summary>
	/// Both arrays need at least three entries, one for each slot.
	/// </summary>
	public void SetEquipTextures(ABResult[] equips, int[] grades)
	{
		// 装備アイコン.
		Equip1.SetTexture(equips[0].GetAssetTexture());
		Equip2.SetTexture(equips[1].GetAssetTexture());
		Equip3.SetTexture(equips[2].GetAssetTexture());

		ABResultBuffer.AddEntries(equips);

		// 強化度合いによる装備BGの色.
		EquipBase1.TextureLeft = grades[0] * 96;
		EquipBase2.TextureLeft = grades[1] * 96;
		EquipBase3.TextureLeft = grades[2] * 96;

		Equip1.SetDirtyFlag();
		Equip2.SetDirtyFlag();
		Equip3.SetDirtyFlag();

		EquipBase1.SetDirtyFlag();
		EquipBase2.SetDirtyFlag();
		EquipBase3.SetDirtyFlag();
	}

	public void SetCharaTexture(ABResult chtex)
	{
		CharaMain.SetTextureToAllMaterial(chtex.GetAssetTexture());
		ABResultBuffer.AddEntry(chtex);
	}
}
