/*
 * Holds a serializable item entry: item id, drop floor, boost, normal and new-drop-group flags,
 * server index, active attributes and an object id, exposed through several item interfaces.
 * Value, icon, sell price and box grade getters return fixed zeros or an empty string. SetSkills
 * and SetValues ignore their arguments.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class HSDWoodBoxEntry : ItemBaseInterface, HCServerProvidedItem, ItemValuesEntry, ItemIconEntry, ItemSkillsEntry, ItemSellableEntry, ItemBoxGradeEntry, ItemDropReservedEntry, HoneycombObjectBase
{
	public int ItemId;
	public int MainParam1;
	public int MainParam2;
	public List<HSDItemActiveAttr> activeAttrs;
	public int dropFloor;
	public bool isBoost;
	public bool isNormal;
	private bool isNewDropGroup;
	public int ServerIndex;
	private BCEDFixedEntry originalData;

	public string HCObjectId;

	#region Interfaces

	public List<HSDItemActiveAttr> DuplicateForDryRun()
	{
		// Returns a new list built from each attribute's own DuplicateForDryRun result, so the
		// returned list is separate from activeAttrs.
		return new List<HSDItemActiveAttr>(activeAttrs.Map(a => a.DuplicateForDryRun()));
	}

	public void SetSkills(List<HSDItemActiveAttr> act, List<HSDItemPassiveSkill> psv)
	{
	}

	public List<HSDItemActiveAttr> ActiveAttrs
	{
		get { return activeAttrs; }
	}

	public List<HSDItemPassiveSkill> PassiveSkills
	{
		// Always null. This entry carries no passive skills, and SetSkills stores nothing.
		get { return null; }
	}

	public int AbstractItemId
	{
		get
		{
			return ItemId;
		}
	}

	public int DropFloor
	{
		get
		{
			return dropFloor;
		}
		set
		{
			dropFloor = value;
		}
	}

	public bool IsBoostEntry
	{
		get
		{
			return isBoost;
		}
		set
		{
			isBoost = value;
		}
	}

	public bool IsNormalEntry
	{
		get
		{
			return isNormal;
		}
		set
		{
			isNormal = value;
		}
	}

	public bool IsNewDropGroup
	{
		get
		{
			return isNewDropGroup;
		}
		set
		{
			isNewDropGroup = value;
		}
	}
	#endregion

	public int BoxGrade { get { return 0; } }

	public int BoxGradeForDisplay
	{
		get
		{
			// Item id 400 displays as grade 3. Every other id falls back to BoxGrade, which is
			// fixed at 0.
			if (AbstractItemId == 400)
				return 3;
			return BoxGrade;
		}
	}

	public int ServerItemIndex
	{
		get { return ServerIndex; }
	}

	public BCEDFixedEntry OriginalData
	{
		get { return originalData; }
		set { originalData = value; }
	}

	public int MoneyForSell { get { return 0; } }

	public string ItemIconAssetBundlePath { get { return string.Empty; } }
	public int ItemIconGrade { get { return 0; } }


	public float MainValue { get { return 0f; } }

	public float SubValue { get { return 0f; } }

	public void SetValues(float Main, float Sub)
	{
	}

	#region HoneyCombDefines

	public string HoneyCombObjectId
	{
		get { return HCObjectId; }
		// Stores the value in the public HCObjectId field, so the property and the field share one
		// value.
		set { HCObjectId = value; }
	}

	#endregion
}
