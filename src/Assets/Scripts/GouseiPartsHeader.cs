/*
 * Holds one target cell and an array of source cells; no behaviour.
 */
using UnityEngine;

//合成パーツ選択の際に予定枠に表示するもの
public class GouseiPartsHeader:LocalMono
{
    public EquipItemCellBase GouseiTo;

    public EquipItemCellBase[] GouseiFrom;
}
