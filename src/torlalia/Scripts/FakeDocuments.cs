/*
 * Builds an in-memory local documents object with one character and a few items, for use without
 * real saved data. CreateInstance creates it on the first call and returns the same cached
 * instance afterwards.
 */
using System.Collections.Generic;

public class FakeDocuments : HSDLocalDocuments
{
    private static HSDLocalDocuments fakeDoc;

    public FakeDocuments()
    {
        this.SetupFakeData();
    }

    public static HSDLocalDocuments CreateInstance()
    {
        if (fakeDoc == null)
        {
            fakeDoc = new FakeDocuments();
        }
        return fakeDoc;
    }

    private void SetupFakeData()
    {
        base.Init();
        this.BuildCache();
        // The character cache is replaced with one holding a single character, keyed by its object
        // id, which also becomes the selected character.
        base.HCCharaCache = new Dictionary<string, HSDCharaEntry>();
        HSDCharaEntry item = new HSDCharaEntry();
        item.CharaId = 1;
        item.CharObjId = "1";
        base.HCCharaCache[item.CharObjId] = item;
        base.HCCurrentSelectedCharObjId = item.CharObjId;
        HSDWeaponEntry entry = ItemsMaster.GetEntry(0x3ea).Create(1, 1) as HSDWeaponEntry;
        this.AddItem(entry);
        // entry2 is the same first weapon, so that weapon is equipped while the second weapon
        // created below stays only in the item list.
        HSDWeaponEntry entry2 = entry;
        this.AddItem(ItemsMaster.GetEntry(0x3ea).Create(1, 1));
        ItemBaseInterface temporary = ItemsMaster.GetEntry(0x1389).CreatePlain();
        this.AddItem(temporary);
        ItemBaseInterface entry5 = ItemsMaster.GetEntry(0x270f).CreatePlain();
        this.AddItem(entry5);
        item.Equips = new List<string>();
        item.Equips.Add(entry2.HoneyCombObjectId);
        item.Equips.Add(temporary.HoneyCombObjectId);
        item.Equips.Add(entry5.HoneyCombObjectId);
        // Rebuilt after items and equips are added so the cache reflects them.
        this.BuildCache();
    }
}
