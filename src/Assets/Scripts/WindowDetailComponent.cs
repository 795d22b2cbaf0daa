/*
 * Fills an equipment detail panel drawn by an SsSprite. It picks texture areas for the header,
 * class and digit parts, shows or hides named parts, loads attribute and passive-skill icons
 * through Resources, and sets the item name's text and color. SetTreasureData draws into the
 * component's own MainSprite and ItemName, using a master entry plus an ItemBaseInterface.
 * EditEquipDetail does the same work for a sprite and TextMesh passed in, using a BCEquipEntry.
 * SetTreasureDataNumberPart fills only the number, attribute and passive parts, from master data
 * alone. Every number is split with SystemExt.SplitToTrimmedDigit, active and passive slots are
 * fixed at three and five, and this code only ever hides the plus-marker parts.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// The instance method draws into this component's two fields, while the two static methods take
/// the sprite and text to draw into, so they run without an instance of this component.
/// </summary>
public class WindowEquipDetailComponent : LocalMono
{
	/// <summary>
	/// Sprite whose named parts get texture areas, hide flags and textures in SetTreasureData; it
	/// must be assigned before that call.
	/// </summary>
	public SsSprite MainSprite;

	/// <summary>
	/// Receives the item name and a color chosen by icon grade.
	/// </summary>
	public TextMesh ItemName;

	/// <summary>
	/// Name colors for icon grades 0 to 3; each channel is its value divided by 256, so 118 gives
	/// about 0.461 and 242 about 0.945, while 1f is full.
	/// </summary>
	public static readonly Color ItemTextColor1 = new Color(1f, 1f, 1f);
	public static readonly Color ItemTextColor2 = new Color(118f * 1f / 256f, 134f * 1f / 256f, 1f);
	public static readonly Color ItemTextColor3 = new Color(1f, 242f * 1f / 256f, 100f * 1f / 256f);
	public static readonly Color ItemTextColor4 = new Color(228f * 1f / 256f, 131f * 1f / 256f, 27f * 1f / 256f);

	/// <summary>
	/// Fills the panel for a held item: name, type, class and equip level come from the master
	/// entry, while grade, main and sub values, attributes and passive skills come from ibi. It
	/// stops early, leaving later parts as they were, when the active attribute list is null or
	/// shorter than three, or the passive list is null or shorter than five.
	/// </summary>
	public void SetTreasureData(ItemsMaster.ItemImplEntry itemImplEntry, ItemBaseInterface ibi)
	{
		ItemName.text = itemImplEntry.ItemName;

		// Weapons and other types use different header rows at the same x 1248: y 184 for a
		// weapon, 216 otherwise.
		if (itemImplEntry.ItemType == "weapon")
		{
			MainSprite.SetPictAreaTemporary("stats_name", 1248, 184);
		}
		else
		{
			MainSprite.SetPictAreaTemporary("stats_name", 1248, 216);
		}

		// Each class picks a row 24 units further down, so sword lands at y 96 and ring at y 216;
		// an unlisted class leaves item_type as it was before the call.
		switch (itemImplEntry.ItemClass)
		{
			case "sword":
				MainSprite.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 4 );
				break;

			case "knife":
				MainSprite.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 5 );
				break;

			case "lance":
				MainSprite.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 6 );
				break;

			case "hammer":
				MainSprite.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 7 );
				break;

			case "shield":
				MainSprite.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 8 );
				break;

			case "ring":
				MainSprite.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 9 );
				break;
		}

		// A grade outside 0 to 3 matches no case, and the name keeps its previous color.
		int iconGrade = ibi.ItemIconGrade;

		switch (iconGrade)
		{
			case 0:
				ItemName.color = ItemTextColor1;
				break;

			case 1:
				ItemName.color = ItemTextColor2;
				break;

			case 2:
				ItemName.color = ItemTextColor3;
				break;

			case 3:
				ItemName.color = ItemTextColor4;
				break;
		}

		// The equip level is split into three values, highest slot first: element 0 goes to
		// num_eq_100 and element 2 to num_eq_1, all reading from x 1024, y 440.
		int[] splitLv = SystemExt.SplitToTrimmedDigit( itemImplEntry.Equipablelevel, 3 );
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_eq_100", 1024, 0 * 672 + 440, 16, splitLv[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_eq_10", 1024, 0 * 672 + 440, 16, splitLv[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_eq_1", 1024, 0 * 672 + 440, 16, splitLv[2]);

		// The main value is converted to int and split into four values for the thousands-to-ones
		// slots, which read from y 0 and pass 32 where the level digits pass 16.
		int mainValue = (int) ibi.MainValue;
		int[] splitMainValue = SystemExt.SplitToTrimmedDigit( mainValue, 4 );
		int at_d1000 = splitMainValue[ 0 ];
		int at_d100 = splitMainValue[ 1 ];
		int at_d10 = splitMainValue[ 2 ];
		int at_d1 = splitMainValue[ 3 ];
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_at_1000", 1024, 0 * 672 + 24 * 0, 32, at_d1000);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_at_100", 1024, 0 * 672 + 24 * 0, 32, at_d100);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_at_10", 1024, 0 * 672 + 24 * 0, 32, at_d10);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_at_1", 1024, 0 * 672 + 24 * 0, 32, at_d1);

		// Only weapons show the crit row; for any other type these five parts are hidden and
		// SubValue is never read.
		bool tf_subvalNotExist = itemImplEntry.ItemType != "weapon";
		MainSprite.SetHideFlagTemporary("crit", 0, tf_subvalNotExist);
		MainSprite.SetHideFlagTemporary("num_cr_100", 0, tf_subvalNotExist);
		MainSprite.SetHideFlagTemporary("num_cr_10", 0, tf_subvalNotExist);
		MainSprite.SetHideFlagTemporary("num_cr_1", 0, tf_subvalNotExist);
		MainSprite.SetHideFlagTemporary("percent", 0, tf_subvalNotExist);

		// SubValue fills the three crit digit slots, read from y 416 rather than the 440 used for
		// equip level.
		if (itemImplEntry.ItemType == "weapon")
		{
			int subValue = (int)ibi.SubValue;
			int[] splitSubValue = SystemExt.SplitToTrimmedDigit( subValue, 3 );
			int cr_d100 = splitSubValue[ 0 ];
			int cr_d10 = splitSubValue[ 1 ];
			int cr_d1 = splitSubValue[ 2 ];
			MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_100", 1024, 0 * 672 + 416, 16, cr_d100);
			MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_10", 1024, 0 * 672 + 416, 16, cr_d10);
			MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_1", 1024, 0 * 672 + 416, 16, cr_d1);
		}

		var activeAttrs = ibi.ActiveAttrs;

		// Either check returns before the passive skills and the plus-marker parts below are
		// touched, so a short list leaves those parts in their prior state.
		if ( activeAttrs == null ) return;
		if ( activeAttrs.Count < 3 ) return;

		// Part names are built from i + 1, so slot 0 uses names ending in 01, such as
		// icon_skl_atv01 and stats_type01.
		for (int i = 0; i < 3; i++)
		{
			var attrIconSkName = string.Format("icon_skl_atv0{0}", i + 1);
			var attrLevel100SkName = string.Format("num_skl0{0}_lv100", i + 1);
			var attrLevel10SkName = string.Format("num_skl0{0}_lv10", i + 1);
			var attrLevel1SkName = string.Format("num_skl0{0}_lv1", i + 1);
			var attrSubPanelSkName = string.Format("sub_panel0{0}", i + 1);
			var attrPlusSkName = string.Format("num_skl0{0}_plus", i + 1);
			var attrPerSkName = string.Format("num_skl0{0}_parcent", i + 1);
			var attrStatsTypeSkName = string.Format("stats_type0{0}", i + 1);

			var a = activeAttrs[ i ];

			// An attribute of type None hides all eight parts of its slot; any other type shows
			// them and fills them in below.
			var NoneAttr = (a.AttrType == HSActiveAttrType.None);
			MainSprite.SetHideFlagTemporary(attrIconSkName, 0, NoneAttr);
			MainSprite.SetHideFlagTemporary(attrLevel100SkName, 0, NoneAttr);
			MainSprite.SetHideFlagTemporary(attrLevel10SkName, 0, NoneAttr);
			MainSprite.SetHideFlagTemporary(attrLevel1SkName, 0, NoneAttr);
			MainSprite.SetHideFlagTemporary(attrSubPanelSkName, 0, NoneAttr);
			MainSprite.SetHideFlagTemporary(attrPlusSkName, 0, NoneAttr);
			MainSprite.SetHideFlagTemporary(attrPerSkName, 0, NoneAttr);
			MainSprite.SetHideFlagTemporary(attrStatsTypeSkName, 0, NoneAttr);

			if (!NoneAttr)
			{
				// Shields take their icon path from the Reg lookup and every other type from the
				// plain lookup, both with 0 as the second argument.
				if ( itemImplEntry.ItemType != "shield" )
				{
					MainSprite.SetNewTexture(attrIconSkName, Resources.Load<Texture2D>( ItemAttributeIcons.GetItemAttributeIconResoursePath(a.AttrType, 0)));
				}
				else
				{
					MainSprite.SetNewTexture(attrIconSkName, Resources.Load<Texture2D>( ItemAttributeIcons.GetItemRegAttributeIconResoursePath(a.AttrType, 0)));
				}

				// The stats_type row depends on the item type and on the attribute's place in
				// HSActiveAttrType's order: for weapons, types after SPD pick y 24 and the rest y
				// 0; for other items, types after SPDRate pick y 72 and the rest y 48.
				if (itemImplEntry.ItemType == "weapon")
				{
					if (a.AttrType > HSActiveAttrType.SPD)
					{
						MainSprite.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 1);
					}
					else
					{
						MainSprite.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 0);
					}
				}
				else
				{
					if (a.AttrType > HSActiveAttrType.SPDRate)
					{
						MainSprite.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 3);
					}
					else
					{
						MainSprite.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 2);
					}
				}

				// AttrLevel is 1-based: level 1 reads TableValues[0], and level 0 would index -1
				// and throw. The three digits show the table value, not the level.
				int lv = a.AttrLevel;
				ActiveAttrs.ActiveAttrEntry entry = ActiveAttrs.GetActiveAttrEntryByAttr(a.AttrType);
				int value = (int)entry.TableValues[(lv - 1)];
				int[] splitValue = SystemExt.SplitToTrimmedDigit(value, 3);
				// Attribute digits read from y 392 and pass 24, unlike the 16 used for the level
				// and crit digits.
				MainSprite.SetPictAreaTemporaryForTrimmedDigit(attrLevel100SkName, 1024, 0 * 672 + 392, 24, splitValue[0]);
				MainSprite.SetPictAreaTemporaryForTrimmedDigit(attrLevel10SkName, 1024, 0 * 672 + 392, 24, splitValue[1]);
				MainSprite.SetPictAreaTemporaryForTrimmedDigit(attrLevel1SkName, 1024, 0 * 672 + 392, 24, splitValue[2]);
			}
		}

		// These nine plus-marker parts are hidden whenever execution gets this far.
		MainSprite.SetHideFlagTemporary("+01", 0, true);
		MainSprite.SetHideFlagTemporary("+02", 0, true);
		MainSprite.SetHideFlagTemporary("+03", 0, true);
		MainSprite.SetHideFlagTemporary("num_sklplus01_10", 0, true);
		MainSprite.SetHideFlagTemporary("num_sklplus01_1", 0, true);
		MainSprite.SetHideFlagTemporary("num_sklplus02_10", 0, true);
		MainSprite.SetHideFlagTemporary("num_sklplus02_1", 0, true);
		MainSprite.SetHideFlagTemporary("num_sklplus03_10", 0, true);
		MainSprite.SetHideFlagTemporary("num_sklplus03_1", 0, true);

		var psvSkills = ibi.PassiveSkills;

		// At least five passive entries are needed, and only the first five are shown.
		if ( psvSkills == null ) return;
		if ( psvSkills.Count < 5 ) return;

		for (int i = 0; i < 5; i++)
		{
			var name = string.Format("icon_skl_psv0{0}", i + 1);
			// A negative PassiveSkillId marks an empty slot and hides its icon; otherwise the icon
			// path is built from the item type and the whole skill entry.
			var tf_Hide = psvSkills[ i ].PassiveSkillId < 0;

			MainSprite.SetHideFlagTemporary(name, 0, tf_Hide);

			if ( ! tf_Hide )
			{
				MainSprite.SetNewTexture(name, Resources.Load<Texture2D>( EqSkillRootComponent.GetResourcePathForPassiveIcon( itemImplEntry.ItemType, psvSkills[ i ] ) ) );
			}
		}

	}

	/// <summary>
	/// Fills the number, attribute and passive parts of target from master data only: MaxValue,
	/// MaxSubValue, and the entry's fixed attributes and passive skills. It never returns early;
	/// instead, slots past the end of each fixed list are hidden. Name, header, class, grade color
	/// and equip level are not set here.
	/// </summary>
	public static void SetTreasureDataNumberPart( SsSprite target, ItemsMaster.ItemImplEntry item )
	{
		// MaxValue is converted to int and laid out in the same four slots and strip as the
		// runtime main value.
		int mainValue = (int) item.MaxValue;

		int[] splitMainValue = SystemExt.SplitToTrimmedDigit( mainValue, 4 );
		int at_d1000 = splitMainValue[ 0 ];
		int at_d100 = splitMainValue[ 1 ];
		int at_d10 = splitMainValue[ 2 ];
		int at_d1 = splitMainValue[ 3 ];
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_1000", 1024, 0 * 672 + 24 * 0, 32, at_d1000);
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_100", 1024, 0 * 672 + 24 * 0, 32, at_d100);
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_10", 1024, 0 * 672 + 24 * 0, 32, at_d10);
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_1", 1024, 0 * 672 + 24 * 0, 32, at_d1);

		// As in the runtime path, the crit parts are shown only for weapons and are filled from
		// MaxSubValue.
		var tf_subvalNotExist = item.ItemType != "weapon";
		target.SetHideFlagTemporary("crit", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("num_cr_100", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("num_cr_10", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("num_cr_1", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("percent", 0, tf_subvalNotExist);

		if (item.ItemType == "weapon")
		{
			int subValue = (int)item.MaxSubValue;
			int[] splitSubValue = SystemExt.SplitToTrimmedDigit( subValue, 3 );
			int cr_d100 = splitSubValue[ 0 ];
			int cr_d10 = splitSubValue[ 1 ];
			int cr_d1 = splitSubValue[ 2 ];
			target.SetPictAreaTemporaryForTrimmedDigit("num_cr_100", 1024, 0 * 672 + 416, 16, cr_d100);
			target.SetPictAreaTemporaryForTrimmedDigit("num_cr_10", 1024, 0 * 672 + 416, 16, cr_d10);
			target.SetPictAreaTemporaryForTrimmedDigit("num_cr_1", 1024, 0 * 672 + 416, 16, cr_d1);
		}

		target.SetHideFlagTemporary("+01", 0, true);
		target.SetHideFlagTemporary("+02", 0, true);
		target.SetHideFlagTemporary("+03", 0, true);
		target.SetHideFlagTemporary("num_sklplus01_10", 0, true);
		target.SetHideFlagTemporary("num_sklplus01_1", 0, true);
		target.SetHideFlagTemporary("num_sklplus02_10", 0, true);
		target.SetHideFlagTemporary("num_sklplus02_1", 0, true);
		target.SetHideFlagTemporary("num_sklplus03_10", 0, true);
		target.SetHideFlagTemporary("num_sklplus03_1", 0, true);

		// Each element pairs an attribute (Item1) with its level (Item2). Slot i is hidden when
		// the list has i or fewer entries, so a two-entry list hides only slot 2.
		var attrs = item.GetFixedAttrsAndLevels();
		for (int i = 0; i < 3; i++)
		{
			var attrIconSkName = string.Format("icon_skl_atv0{0}", i + 1);
			var attrLevel100SkName = string.Format("num_skl0{0}_lv100", i + 1);
			var attrLevel10SkName = string.Format("num_skl0{0}_lv10", i + 1);
			var attrLevel1SkName = string.Format("num_skl0{0}_lv1", i + 1);
			var attrSubPanelSkName = string.Format("sub_panel0{0}", i + 1);
			var attrPlusSkName = string.Format("num_skl0{0}_plus", i + 1);
			var attrPerSkName = string.Format("num_skl0{0}_parcent", i + 1);
			var attrStatsTypeSkName = string.Format("stats_type0{0}", i + 1);

			if ( attrs.Count <= i )
			{
				target.SetHideFlagTemporary(attrLevel100SkName, 0, true);
				target.SetHideFlagTemporary(attrLevel10SkName, 0, true);
				target.SetHideFlagTemporary(attrLevel1SkName, 0, true);
				target.SetHideFlagTemporary(attrIconSkName, 0, true);
				target.SetHideFlagTemporary(attrSubPanelSkName, 0, true);
				target.SetHideFlagTemporary(attrPlusSkName, 0, true);
				target.SetHideFlagTemporary(attrPerSkName, 0, true);
				target.SetHideFlagTemporary(attrStatsTypeSkName, 0, true);
			}
			else
			{
				target.SetHideFlagTemporary(attrLevel100SkName, 0, false);
				target.SetHideFlagTemporary(attrLevel10SkName, 0, false);
				target.SetHideFlagTemporary(attrLevel1SkName, 0, false);
				target.SetHideFlagTemporary(attrIconSkName, 0, false);
				target.SetHideFlagTemporary(attrSubPanelSkName, 0, false);
				target.SetHideFlagTemporary(attrPlusSkName, 0, false);
				target.SetHideFlagTemporary(attrPerSkName, 0, false);
				target.SetHideFlagTemporary(attrStatsTypeSkName, 0, false);

				// Non-shields pass the item along with the attribute to the icon lookup; shields
				// add 1000 to the attribute's int value and cast the result to HSActiveAttrType
				// for the Reg lookup, the same shift used below for non-weapons.
				if ( item.ItemType != "shield" )
				{
					target.SetNewTexture(attrIconSkName, Resources.Load<Texture2D>( ItemAttributeIcons.GetItemAttributeIconResoursePath(item, attrs[ i ].Item1, 0)));
				}
				else
				{
					target.SetNewTexture(attrIconSkName, Resources.Load<Texture2D>( ItemAttributeIcons.GetItemRegAttributeIconResoursePath((HSActiveAttrType)((int)attrs[i].Item1 + 1000), 0)));
				}

				int lv = attrs[ i ].Item2;
				// intType holds the attribute as an int in HSActiveAttrType's numbering: unchanged
				// for weapons and shifted by 1000 for every other type, so 3 becomes 1003. The
				// same value picks the stats_type row and the ActiveAttrs entry.
				int intType = 0;
				if (item.ItemType == "weapon")
				{
					intType = (int)attrs[ i ].Item1;

					if (intType > (int)HSActiveAttrType.SPD)
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 1);
					}
					else
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 0);
					}
				}
				else
				{
					intType = (int)attrs[i].Item1 + 1000;

					if (intType > (int)HSActiveAttrType.SPDRate)
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 3);
					}
					else
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 2);
					}
				}

				ActiveAttrs.ActiveAttrEntry entry = ActiveAttrs.GetActiveAttrEntryByAttr((HSActiveAttrType)intType);
				// As in SetTreasureData, level 1 reads TableValues[0], and the table value, not
				// the level, fills the three digit slots.
				int value = (int)entry.TableValues[(lv - 1)];
				int[] splitValue = SystemExt.SplitToTrimmedDigit(value, 3);
				target.SetPictAreaTemporaryForTrimmedDigit(attrLevel100SkName, 1024, 0 * 672 + 392, 24, splitValue[0]);
				target.SetPictAreaTemporaryForTrimmedDigit(attrLevel10SkName, 1024, 0 * 672 + 392, 24, splitValue[1]);
				target.SetPictAreaTemporaryForTrimmedDigit(attrLevel1SkName, 1024, 0 * 672 + 392, 24, splitValue[2]);
			}
		}

		// Fixed passive skill ids fill the five slots in order; slots from Length onward are
		// hidden, so an empty array hides all five.
		var fixedPsvSkills = item.GetFixedPassiveSkills();
		for (int i = 0; i < 5; i++)
		{
			var name = string.Format("icon_skl_psv0{0}", i + 1);

			if ( fixedPsvSkills.Length <= i )
			{
				target.SetHideFlagTemporary(name, 0, true);
			}
			else
			{
				target.SetHideFlagTemporary(name, 0, false);
				target.SetNewTexture(name, Resources.Load<Texture2D>( 
					EqSkillRootComponent.GetResourcePathForPassiveIconById( item.ItemType, fixedPsvSkills[i] )
				) );
			}
		}
	}

	/// <summary>
	/// Fills target and tMesh from an owned equipment entry and does nothing when bEnt is null.
	/// Name, class and equip level come from the master entry found by AbstractItemId, while grade,
	/// values, lock state, attributes and passive skills come from bEnt. Every item type check uses
	/// EquipItemTypeString, not the master entry's ItemType.
	/// </summary>
	public static void EditEquipDetail(SsSprite target, TextMesh tMesh, HSDLocalDocuments doc, BCEquipEntry bEnt)
	{
		var eq = bEnt;
		if ( eq == null ) return;

		var item = ItemsMaster.GetEntry( eq.AbstractItemId );

		tMesh.text = item.ItemName;

		// Same header rows as SetTreasureData: y 184 for a weapon and 216 for any other type.
		if (eq.EquipItemTypeString == "weapon")
		{
			target.SetPictAreaTemporary("stats_name", 1248, 184);
		}
		else
		{
			target.SetPictAreaTemporary("stats_name", 1248, 216);
		}

		// Same class rows as SetTreasureData: sword starts at y 96 and each listed class moves 24
		// further; an unlisted class leaves item_type unchanged.
		switch (item.ItemClass)
		{
			case "sword":
				target.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 4 );
				break;

			case "knife":
				target.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 5 );
				break;

			case "lance":
				target.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 6 );
				break;

			case "hammer":
				target.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 7 );
				break;

			case "shield":
				target.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 8 );
				break;

			case "ring":
				target.SetPictAreaTemporary("item_type", 0, 0 * 624 + 24 * 9 );
				break;
		}

		int iconGrade = eq.ItemIconGrade;

		// Grades 0 to 3 map to ItemTextColor1 through ItemTextColor4; any other grade leaves
		// tMesh's color as it was.
		switch (iconGrade)
		{
			case 0:
				tMesh.color = ItemTextColor1;
				break;

			case 1:
				tMesh.color = ItemTextColor2;
				break;

			case 2:
				tMesh.color = ItemTextColor3;
				break;

			case 3:
				tMesh.color = ItemTextColor4;
				break;
		}

		int[] splitLv = SystemExt.SplitToTrimmedDigit( item.Equipablelevel, 3 );
		target.SetPictAreaTemporaryForTrimmedDigit("num_eq_100", 1024, 0 * 672 + 440, 16, splitLv[0]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_eq_10", 1024, 0 * 672 + 440, 16, splitLv[1]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_eq_1", 1024, 0 * 672 + 440, 16, splitLv[2]);

		// The lock part moves along x: 744 (24 * 31) when favourite-locked and 672 (24 * 28)
		// otherwise, at y 416.
		var tf_isFLock = eq.IsFavoriteLock;
		target.SetPictAreaTemporary("lock", tf_isFLock ? 24 * 31 : 24 * 28, 0 * 672 + 416 );

		int mainValue = (int) eq.MainValue;

		int[] splitMainValue = SystemExt.SplitToTrimmedDigit( mainValue, 4 );
		int at_d1000 = splitMainValue[ 0 ];
		int at_d100 = splitMainValue[ 1 ];
		int at_d10 = splitMainValue[ 2 ];
		int at_d1 = splitMainValue[ 3 ];
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_1000", 1024, 0 * 672 + 24 * 0, 32, at_d1000);
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_100", 1024, 0 * 672 + 24 * 0, 32, at_d100);
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_10", 1024, 0 * 672 + 24 * 0, 32, at_d10);
		target.SetPictAreaTemporaryForTrimmedDigit("num_at_1", 1024, 0 * 672 + 24 * 0, 32, at_d1);

		var tf_subvalNotExist = eq.EquipItemTypeString != "weapon";
		target.SetHideFlagTemporary("crit", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("num_cr_100", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("num_cr_10", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("num_cr_1", 0, tf_subvalNotExist);
		target.SetHideFlagTemporary("percent", 0, tf_subvalNotExist);

		if (eq.EquipItemTypeString == "weapon")
		{
			int subValue = (int)eq.SubValue;
			int[] splitSubValue = SystemExt.SplitToTrimmedDigit( subValue, 3 );
			int cr_d100 = splitSubValue[ 0 ];
			int cr_d10 = splitSubValue[ 1 ];
			int cr_d1 = splitSubValue[ 2 ];
			target.SetPictAreaTemporaryForTrimmedDigit("num_cr_100", 1024, 0 * 672 + 416, 16, cr_d100);
			target.SetPictAreaTemporaryForTrimmedDigit("num_cr_10", 1024, 0 * 672 + 416, 16, cr_d10);
			target.SetPictAreaTemporaryForTrimmedDigit("num_cr_1", 1024, 0 * 672 + 416, 16, cr_d1);
		}

		var activeAttrs = eq.ActiveAttrs;

		// These are the same early exits as in SetTreasureData, but here they also skip the second
		// lock update and the plus-marker hiding at the end.
		if ( activeAttrs == null ) return;
		if ( activeAttrs.Count < 3 ) return;

		for (int i = 0; i < 3; i++)
		{
			var attrIconSkName = string.Format("icon_skl_atv0{0}", i + 1);
			var attrLevel100SkName = string.Format("num_skl0{0}_lv100", i + 1);
			var attrLevel10SkName = string.Format("num_skl0{0}_lv10", i + 1);
			var attrLevel1SkName = string.Format("num_skl0{0}_lv1", i + 1);
			var attrSubPanelSkName = string.Format("sub_panel0{0}", i + 1);
			var attrPlusSkName = string.Format("num_skl0{0}_plus", i + 1);
			var attrPerSkName = string.Format("num_skl0{0}_parcent", i + 1);
			var attrStatsTypeSkName = string.Format("stats_type0{0}", i + 1);

			var a = activeAttrs[ i ];

			var NoneAttr = (a.AttrType == HSActiveAttrType.None);
			target.SetHideFlagTemporary(attrIconSkName, 0, NoneAttr);
			target.SetHideFlagTemporary(attrLevel100SkName, 0, NoneAttr);
			target.SetHideFlagTemporary(attrLevel10SkName, 0, NoneAttr);
			target.SetHideFlagTemporary(attrLevel1SkName, 0, NoneAttr);
			target.SetHideFlagTemporary(attrSubPanelSkName, 0, NoneAttr);
			target.SetHideFlagTemporary(attrPlusSkName, 0, NoneAttr);
			target.SetHideFlagTemporary(attrPerSkName, 0, NoneAttr);
			target.SetHideFlagTemporary(attrStatsTypeSkName, 0, NoneAttr);

			if (!NoneAttr)
			{
				if ( eq.EquipItemTypeString != "shield" )
				{
					target.SetNewTexture(attrIconSkName, Resources.Load<Texture2D>( ItemAttributeIcons.GetItemAttributeIconResoursePath(a.AttrType, 0)));
				}
				else
				{
					target.SetNewTexture(attrIconSkName, Resources.Load<Texture2D>( ItemAttributeIcons.GetItemRegAttributeIconResoursePath(a.AttrType, 0)));
				}

				if (eq.EquipItemTypeString == "weapon")
				{
					
					if (a.AttrType > HSActiveAttrType.SPD)
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 1);
					}
					else
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 0);
					}
				}
				else
				{
					if (a.AttrType > HSActiveAttrType.SPDRate)
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 3);
					}
					else
					{
						target.SetPictAreaTemporary(attrStatsTypeSkName, 0, 24 * 2);
					}
				}

				int lv = a.AttrLevel;
				ActiveAttrs.ActiveAttrEntry entry = ActiveAttrs.GetActiveAttrEntryByAttr(a.AttrType);
				int value = (int)entry.TableValues[(lv - 1)];
				int[] splitValue = SystemExt.SplitToTrimmedDigit(value, 3);
				target.SetPictAreaTemporaryForTrimmedDigit(attrLevel100SkName, 1024, 0 * 672 + 392, 24, splitValue[0]);
				target.SetPictAreaTemporaryForTrimmedDigit(attrLevel10SkName, 1024, 0 * 672 + 392, 24, splitValue[1]);
				target.SetPictAreaTemporaryForTrimmedDigit(attrLevel1SkName, 1024, 0 * 672 + 392, 24, splitValue[2]);
			}
		}

		var psvSkills = eq.PassiveSkills;

		if ( psvSkills == null ) return;
		if ( psvSkills.Count < 5 ) return;

		for (int i = 0; i < 5; i++)
		{
			var name = string.Format("icon_skl_psv0{0}", i + 1);
			var tf_Hide = psvSkills[ i ].PassiveSkillId < 0;

			target.SetHideFlagTemporary(name, 0, tf_Hide);

			if ( ! tf_Hide )
			{
				// Icons are looked up by skill id alone, whereas SetTreasureData passes the whole
				// skill entry.
				target.SetNewTexture(name, Resources.Load<Texture2D>( EqSkillRootComponent.GetResourcePathForPassiveIconById( eq.EquipItemTypeString, psvSkills[ i ].PassiveSkillId ) ) );
			}
		}

		// Reached only when both lists pass their checks; it sets the lock part with the same
		// offsets chosen above.
		if ( ! eq.IsFavoriteLock )
		{
			target.SetPictAreaTemporary("lock", 24 * 28, 0 * 672 + 416 );
		}
		else
		{
			target.SetPictAreaTemporary("lock", 24 * 31, 0 * 672 + 416 );
		}

		// These parts are hidden last here, so any early return above leaves them as they were.
		target.SetHideFlagTemporary("+01", 0, true);
		target.SetHideFlagTemporary("+02", 0, true);
		target.SetHideFlagTemporary("+03", 0, true);
		target.SetHideFlagTemporary("num_sklplus01_10", 0, true);
		target.SetHideFlagTemporary("num_sklplus01_1", 0, true);
		target.SetHideFlagTemporary("num_sklplus02_10", 0, true);
		target.SetHideFlagTemporary("num_sklplus02_1", 0, true);
		target.SetHideFlagTemporary("num_sklplus03_10", 0, true);
		target.SetHideFlagTemporary("num_sklplus03_1", 0, true);
	}
}
