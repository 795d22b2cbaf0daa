/*
 * Holds scene references for a paged grid of item cells and has no behaviour of its own: the
 * cells, the page-turn buttons, two page text meshes and the owning UI root.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;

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
