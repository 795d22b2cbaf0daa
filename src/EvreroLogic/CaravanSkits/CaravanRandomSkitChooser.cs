/*
 * Picks three character entries for a caravan skit, one per position. Each position tries random
 * group choosers in a fixed order over the ids from doc.GetCharaIds(). If every chooser returns
 * null, it falls back to a random id from GetCharaIdsForCaravan. Position 1 tries A, then B, then
 * C or D. Position 2 tries B first, then A, then C or D. Position 3 uses the single combined
 * A/B/C/D chooser.
 */
using UnityEngine;

public static class CaravanRandomSkitChooser {
    public static CharaPersonalMaster.PersonalEntry[] ChooseCaravanCharas(HSDLocalDocuments doc) {
        var e1 = ChooseForPosition1(doc);
        // Each later position receives the ids picked before it, so these three calls must run in
        // this order.
        var e2 = ChooseForPosition2(doc, new int[] { e1.CharaId });
        var e3 = ChooseForPosition3(doc, new int[] { e1.CharaId, e2.CharaId });
        return new CharaPersonalMaster.PersonalEntry[] { e1, e2, e3 };
    }

    private static CharaPersonalMaster.PersonalEntry ChooseForPosition1(HSDLocalDocuments doc) {
        CharaPersonalMaster.PersonalEntry ret = null;

        var haveIds = doc.GetCharaIds();
        // A null from a group chooser moves the search on to the next group.
        ret = CharaPersonalMaster.ChooseRandomGroupA(haveIds);
        if (ret != null)
            return ret;

        ret = CharaPersonalMaster.ChooseRandomGroupB(haveIds);
        if (ret != null)
            return ret;

        ret = CharaPersonalMaster.ChooseRandomGroupCorD(haveIds);
        if (ret != null)
            return ret;

        var myTentIds = doc.GetCharaIdsForCaravan();
        // An empty caravan list makes this position null, so ChooseOne is only reached with at
        // least one id.
        if (myTentIds.Length == 0)
            return null;
        return CharaPersonalMaster.GetEntryById(myTentIds.ChooseOne());
    }

    private static CharaPersonalMaster.PersonalEntry ChooseForPosition2(HSDLocalDocuments doc, params int[] excludes) {
        CharaPersonalMaster.PersonalEntry ret = null;

        var haveIds = doc.GetCharaIds();
        // The ids picked for earlier positions are passed through CreateMerged together with the
        // owned ids before any group is tried.
        haveIds = haveIds.CreateMerged(excludes);
        ret = CharaPersonalMaster.ChooseRandomGroupB(haveIds);
        if (ret != null)
            return ret;

        ret = CharaPersonalMaster.ChooseRandomGroupA(haveIds);
        if (ret != null)
            return ret;

        ret = CharaPersonalMaster.ChooseRandomGroupCorD(haveIds);
        if (ret != null)
            return ret;

        var myTentIds = doc.GetCharaIdsForCaravan();
        if (myTentIds.Length == 0)
            return null;
        return CharaPersonalMaster.GetEntryById(myTentIds.ChooseOne());
    }

    private static CharaPersonalMaster.PersonalEntry ChooseForPosition3(HSDLocalDocuments doc, params int[] excludes) {
        CharaPersonalMaster.PersonalEntry ret = null;

        var haveIds = doc.GetCharaIds();
        haveIds = haveIds.CreateMerged(excludes);
        ret = CharaPersonalMaster.ChooseRandomGroupAorBorCorD(haveIds);
        if (ret != null)
            return ret;

        var myTentIds = doc.GetCharaIdsForCaravan();
        if (myTentIds.Length == 0)
            return null;
        return CharaPersonalMaster.GetEntryById(myTentIds.ChooseOne());
    }
}
