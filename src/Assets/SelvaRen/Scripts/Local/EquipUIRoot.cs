/*
 * Holds the equipment screen's slot and text references and offers two display helpers: one writes
 * an inventory count pair, the other blanks the item detail texts.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;

// ================================================================================================
// アイテムセル
// ================================================================================================

public class EquipUIRoot : LocalMono
{
    // キャラデータ
    //_________装備部分______________
    public EquipItemCellBase EquipWeapon = null;
    public EquipItemCellBase EquipShield = null;

    // Detail
    public TextMesh InventoryDen = null;
    public TextMesh InventoryNum = null;

    public TextMesh ItemName = null;

    public TextMesh ItemParam01 = null;
    public TextMesh ItemParam02 = null;

    public TextMesh ItemParamText01 = null;
    public TextMesh ItemParamText02 = null;
    public TextMesh ItemParamText03 = null;
    public TextMesh ItemParamText04 = null;

    //-----------------------------------------------------------------------------
    public void SetTotalNumbers (int n, int d)
    {
        // n goes to InventoryNum and d to InventoryDen; for example (12, 50) shows 12 and 50 in
        // those two text meshes.
        this.InventoryNum.text = n.ToString ();
        this.InventoryDen.text = d.ToString ();
    }

    public void ClearDisplay ()
    {
        // The name and all six parameter texts are cleared, while the inventory counts and equip
        // slots are left as they are.
        this.ItemName.text = string.Empty;
        this.ItemParam01.text = string.Empty;
        this.ItemParam02.text = string.Empty;
        this.ItemParamText01.text = string.Empty;
        this.ItemParamText02.text = string.Empty;
        this.ItemParamText03.text = string.Empty;
        this.ItemParamText04.text = string.Empty;
    }
}
