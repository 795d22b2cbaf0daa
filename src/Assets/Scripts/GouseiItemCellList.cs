/*
 * Holds the list's cells, page buttons, page number texts, a previous focus and a
 * GameObject-to-index cache; no behaviour is defined here.
 */
using System.Collections.Generic;
using UnityEngine;

//装備画面内で使うCellを操作するクラス
public class GouseiItemCellList : LocalMono
{
    public EquipUIRoot UIRoot;

    public EquipItemCellBase[] ItemCells;

    public GameObject NextPageButton;
    public GameObject PrevPageButton;

    EquipItemCellBase focusPrev = null;

    public TextMesh PageNum;
    public TextMesh PageDen;

    Dictionary<GameObject, int> cacheForIndex;
}
