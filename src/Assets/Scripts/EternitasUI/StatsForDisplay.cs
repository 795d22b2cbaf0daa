/*
 * Borrows three display components to show an item's details and later returns them to where they
 * were. Opening records each component's parent and local position in a ComponentStateStash,
 * reparents it, and fills in the name, level digits and type pictures; CloseInfo restores every
 * stash and clears them.
 */
using System;
using UnityEngine;

[System.Serializable]
public class StatsForDisplay {

	public EqSkillRootComponent EqSkill;

	public SsSprite EquipDetail;

	public TextMesh ItemName;

	private ComponentStateStash[] stash;

    /// <summary>
    /// 図鑑詳細用
    /// </summary>
    public void OpenForDropItemDetail(Transform newParent, ItemsMaster.ItemImplEntry  ent, bool isAcquired) {
        // Must be paired with CloseInfo: opening again first replaces the stash with the
        // already-moved state.
        stash = new ComponentStateStash[3];
        stash[0] = new ComponentStateStash(EqSkill);
        stash[1] = new ComponentStateStash(EquipDetail);
        stash[2] = new ComponentStateStash(ItemName);

        // Assigning transform.parent keeps world position, so the components stay where they were
        // on screen under the new parent.
        EqSkill.transform.parent = newParent;
        EquipDetail.transform.parent = newParent;
        ItemName.transform.parent = newParent;

        if(isAcquired)
        {
            ItemName.text = ent.ItemName;
        }
        else
        {
            // Unacquired items show a placeholder instead of their name.
            ItemName.text = "？？？？";
        }
        

        // Three digits are taken from the equip level, and each is set into its own picture area.
        int[] nums = ent.Equipablelevel.SplitToTrimmedDigit(3);
        EquipDetail.SetPictAreaTemporaryForTrimmedDigit("num_eq_100", 1024, 440, 16, nums[0]);
        EquipDetail.SetPictAreaTemporaryForTrimmedDigit("num_eq_10" , 1024, 440, 16, nums[1]);
        EquipDetail.SetPictAreaTemporaryForTrimmedDigit("num_eq_1"  , 1024, 440, 16, nums[2]);

        if (ent.ItemType == "weapon")
        {
            EquipDetail.SetPictAreaTemporary("stats_name", 1248, 184);
        }
        else
        {
            EquipDetail.SetPictAreaTemporary("stats_name", 1248, 216);
        }

        // Classes not listed leave the item_type area as it was.
        switch (ent.ItemClass)
        {
            case "sword":
                EquipDetail.SetPictAreaTemporary("item_type", 0, 96);
                break;
            case "knife":
                EquipDetail.SetPictAreaTemporary("item_type", 0, 120);
                break;
            case "lance":
                EquipDetail.SetPictAreaTemporary("item_type", 0, 144);
                break;
            case "hammer":
                EquipDetail.SetPictAreaTemporary("item_type", 0, 168);
                break;
            case "shield":
                EquipDetail.SetPictAreaTemporary("item_type", 0, 192);
                break;
            case "ring":
                EquipDetail.SetPictAreaTemporary("item_type", 0, 216);
                break;
        }

        WindowEquipDetailComponent.SetTreasureDataNumberPart(EquipDetail, ent);
        this.EqSkill.SetWindowActive(false);

    }
	
	public void CloseInfo() {
        // Null after a close, so a second CloseInfo does nothing.
        if (this.stash != null)
        {
            for (int i = 0; i < this.stash.Length; i++)
            {
                this.stash [i].Restore ();
            }

            this.stash = null;
        }
    }
}

/// <summary>
/// Snapshot of a component's parent and local position for a later Restore.
/// </summary>
public class ComponentStateStash {
	public Transform OriginalParent;
	public Vector3   OriginalLocalPotision;
    public Component Original;
	public ComponentStateStash(Component orig) {
		OriginalParent        = orig.transform.parent;
		OriginalLocalPotision = orig.transform.localPosition;
		Original = orig;
	}

	public void Restore() {
		// Parent comes back before the local position because setting transform.parent keeps world
		// position; the saved local position is then applied in the original parent. References
		// are dropped afterwards, so each stash restores once.
		Original.transform.parent = OriginalParent;
		Original.transform.localPosition  = OriginalLocalPotision;
		Original = null;
		OriginalParent = null;
	}
}
