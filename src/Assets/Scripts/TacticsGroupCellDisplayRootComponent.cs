/*
 * A recycled table cell that shows one tactics group: its name, how many of its entries are
 * developed out of the total, and a color animation. The table calls OnCreate or OnRecycle with
 * the cell's index, and OnRefresh when the data changes. Each path ends in refresh, which reads
 * the group for that index from the TacticsGroupDataSource and the group's entries from
 * TacticsEntriesMaster.TheInstance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TacticsGroupCellDisplayRootComponent
    : LocalMonoPrefabCellBase
{
    public SsSprite MainSprite;
    public SsAnimation RedAnime;
    public SsAnimation YellowAnime;
    public SsAnimation BlueAnime;

    public TextMesh GroupName;
    public TextMesh TacticsCount;

    private int ei;
    private PrefabTableView theParent;
    private TacticsGroupDataSource Source;

    /// <summary>
    /// Fixed row height; OpenTacticsGroupSet also uses 120 per row to size the scroll range.
    /// </summary>
    public override float PrefabHeight { get { return 120f; } }
    public override string TrySsHitTest(Vector3 pos, out SsSprite sprite)
    {
        sprite = MainSprite;
        return MainSprite.GetFirstHitForInput(pos);
    }

    public override int ElementIndex
    {
        get
        {
            return ei;
        }
        set
        {
            ei = value;
        }
    }

    public override void OnCreate(PrefabTableView parent, int i)
    {
        theParent = parent;
        ei = i;

        refresh();
    }

    /// <summary>
    /// A recycled cell reuses the parent stored at creation and only takes the new index.
    /// </summary>
    public override void OnRecycle(int i)
    {
        OnCreate(theParent, i);
    }

    public override void OnRefresh(PrefabTableView source)
    {
        // A cell whose table holds another data source type is left unchanged.
        var datasource = source.DataSource.DataSource as TacticsGroupDataSource;
        if (datasource == null)
        {
            return;
        }
        Source = datasource;
        refresh();
    }

    private void refresh()
    {
        Dictionary<TacticsEntriesMaster.TacticsGroup, List<TacticsEntriesMaster.TacticsEntry>> tacticsGroupDictionary = TacticsEntriesMaster.TheInstance.TacticsEntries;
        // Without a parent table the cell is hidden and no data is read.
        if (this.parent == null)
        {
            this.SetGameObjectActive(false);
            return;
        }

        if (tacticsGroupDictionary == null)
        {
            return;
        }

        if(this.parent.DataSource == null)
        {
            return;
        }

        Source = this.parent.DataSource.DataSource as TacticsGroupDataSource;

        var ds = Source;
        // An index outside 0 to the number of groups minus one hides the cell; with four groups,
        // index 4 is hidden.
        if (this.ElementIndex < 0 || this.ElementIndex >= tacticsGroupDictionary.Count)
        {
            this.SetGameObjectActive(false);
            return;
        }
        this.SetGameObjectActive(true);

        TacticsEntriesMaster.TacticsGroup group = ds[ElementIndex];

        if (tacticsGroupDictionary[group] != null)
        {
            // The name comes from the first entry, so this needs at least one entry in the group.
            GroupName.text = tacticsGroupDictionary[group][0].GroupName;
            int developingCount = 0;
            foreach (var entry in tacticsGroupDictionary[group])
            {
                if (entry.IsDeveloped == true)
                {
                    ++developingCount;
                }
            }
            // Shows developed over total; for example, 2 developed out of 5 gives "2/5".
            TacticsCount.text = string.Format("{0}/{1}", developingCount, tacticsGroupDictionary[group].Count);
            // Both red groups share one animation; None matches no branch and keeps the current
            // animation.
            if(group == TacticsEntriesMaster.TacticsGroup.Red01 || group == TacticsEntriesMaster.TacticsGroup.Red00)
            {
                MainSprite.Animation = RedAnime;
            }
            else if(group == TacticsEntriesMaster.TacticsGroup.Yellow01)
            {
                MainSprite.Animation = YellowAnime;
            }
            else if (group == TacticsEntriesMaster.TacticsGroup.Blue01)
            {
                MainSprite.Animation = BlueAnime;
            }
        }
    }

    public override GameObject ThisGameObject
    {
        get
        {
            return this.gameObject;
        }
    }
}
