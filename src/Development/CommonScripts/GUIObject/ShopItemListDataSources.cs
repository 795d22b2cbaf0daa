/*
 * Converts ShopEntriesMaster.ShopEntry lists into entries for the shop list. The two sources map
 * the same fields and differ only in the EntryType they set: ShopItem or ShopMoney.
 */
using System.Collections.Generic;
using UnityEngine;

public class NormalShopItemDataSource : ShopItemDataSouce
{
    public void ImportDataFromItem(List<ShopEntriesMaster.ShopEntry> source)
    {
        foreach (var item in source)
        {
            // Nothing is cleared first. OriginalEntry keeps the source record alongside the copied
            // title, abstract, price and description.
            var add = new NormalShopItemDataEntry();
            add.EntryType = ShopItemDataKind.ShopItem;
            add.Title = item.ItemName;
            add.Abstract = item.Description;
            add.Price = item.Cost;
            add.Descripion = item.DetailDescription;
            add.OriginalEntry = item;
            Add(add);
        }
    }
    
}

public class ShopByMoneyItemDataSource : ShopItemDataSouce
{
    public void ImportDataFromItem(List<ShopEntriesMaster.ShopEntry> source)
    {
        foreach (var item in source)
        {
            // Same field mapping as NormalShopItemDataSource, but with EntryType ShopMoney.
            var add = new NormalShopItemDataEntry();
            add.EntryType = ShopItemDataKind.ShopMoney;
            add.Title = item.ItemName;
            add.Abstract = item.Description;
            add.Price = item.Cost;
            add.Descripion = item.DetailDescription;
            add.OriginalEntry = item;
            Add(add);
        }
    }
}
