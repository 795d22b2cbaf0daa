using UnityEngine;
using UnityEngine.UI;

using LitJson;
using LanroNor;

// ================================================================================================
// アイテムセル
// ================================================================================================

 
public class EquipItemCellList : LocalMono
{
    // ページ送り
    public EquipUIRoot UIRoot;
    public EquipItemCellBase[] ItemCells;
    public GameObject NextPageButton;
    public GameObject PrevPageButton;
    public TextMesh PageNum;
    public TextMesh PageDen;
}
