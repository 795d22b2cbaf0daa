/*
 * Table cell that shows one character: its name, its face and, for each special item the character
 * requires, the item picture, the number needed and the number owned as two-digit sprites. The
 * parent table view calls OnCreate with an index into its list of character entries, and OnRecycle
 * when the cell is reused. Both end in refresh, which reads the same list through the stored
 * parent. The face stays hidden until the parent delivers its texture through a callback.
 */
using UnityEngine;

public class WindowCharDisplayRootComponent : LocalMonoPrefabCellBase
{
    public SsSprite MainSprite;
    public TextMesh NameText;

    int ei = 0;
    BuyCharasSelectorRootComponent theParent;

    ShopItemDataSouce Source;

    /// <summary>
    /// Writes number as two digits into the item_NN_num_10 and item_NN_num_1 parts, where NN is the
    /// slot number padded to two digits; slot 1 gives item_01.
    /// </summary>
    public static void SetItemsNumber(SsSprite Target, int no1to3, int number)
    {
        // 0-99
        int[] rnds = number.SplitToDigit(2);
        Target.SetPictAreaTemporaryForDigit(string.Format("item_{0:D2}_num_10", no1to3), 0, 552, 16, rnds[0]);
        Target.SetPictAreaTemporaryForDigit(string.Format("item_{0:D2}_num_1", no1to3), 0, 552, 16, rnds[1]);
    }

    /// <summary>
    /// Plays the tap sound on each hit test, then returns the name of the first part under pos.
    /// </summary>
    public override string TrySsHitTest(Vector3 pos, out SsSprite sprite)
    {
        sprite = MainSprite;
        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
        return MainSprite.GetFirstHitForInput(pos);
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public override float PrefabHeight
    {
        get { return 196.0f; }
    }

    public override int ElementIndex
    {
        get { return ei; }
        set { ei = value; }
    }

    public override void OnCreate(PrefabTableView parent, int i)
    {
        theParent = parent as BuyCharasSelectorRootComponent;

        var source = theParent.DataSource.DataSource as System.Collections.Generic.List<CharaPersonalMaster.PersonalEntry>;
        this.ei = i;
        // With no list, the cell is left as it is, though the index has already been stored.
        if (source == null) { return; }
        // Indexes past the end of the list hide the cell instead of showing its previous content.
        if (i < 0 || i >= source.Count)
        {
            this.SetGameObjectActive(false);
            return;
        }

        this.SetGameObjectActive(true);

        NameText.text = string.Format("{0}", source[i].CharaName);
        ei = i;

        refresh();
    }

    public override void OnRecycle(int i)
    {
        this.OnCreate(theParent, i);
    }

    public override void OnRefresh(PrefabTableView source)
    {
    }

    void refresh()
    {

        // Leaves the cell's sprites unchanged until the parent's data is ready.
        if (!theParent.IsDataReady) { return; }

        var source = theParent.DataSource.DataSource as System.Collections.Generic.List<CharaPersonalMaster.PersonalEntry>;

        var pe = source[ei];
        pe.FetchRelatedData();

        if (pe.RelatedShopData != null)
        {

            // Slot i + 1 shows requirement i, so the first requirement goes to item_01 and
            // special01.
            for (int i = 0; i < pe.RelatedShopData.SpecialInfo.Count; i++)
            {
                var specialInfoEntry = pe.RelatedShopData.SpecialInfo[i];
                int need = specialInfoEntry.Item2;

                // アイテムサムネ
                SetItemsNumber(MainSprite, i + 1, need);

                // アイテム画像
                MainSprite.SetNewTexture(string.Format("special{0:D2}", i + 1), PossesionRootComponent.GetSpecialItemTexture(specialInfoEntry.Item1));

                // 必要数表示
                int[] rnds = need.SplitToDigit(2);
                MainSprite.SetPictAreaTemporaryForDigit(string.Format("item_{0:D2}_num_10", i + 1), 0, 552, 16, rnds[0]);
                MainSprite.SetPictAreaTemporaryForDigit(string.Format("item_{0:D2}_num_1", i + 1), 0, 552, 16, rnds[1]);

                // 所持数表示
                int have = this.theParent.GetScene.GetLocalDocuments().Specials[specialInfoEntry.Item1];


                // Chooses a different picture column for the owned digits when the owned count is
                // below the need: need 5 and have 3 picks 328, while have 5 picks 152.
                int haveColor = have < need ? 328 : 152;

                int[] rnds2 = have.SplitToDigit(2);
                MainSprite.SetPictAreaTemporaryForDigit(string.Format("item_s_{0:D2}_num_10", i + 1), haveColor, 760, 16, rnds2[0]);
                MainSprite.SetPictAreaTemporaryForDigit(string.Format("item_s_{0:D2}_num_1", i + 1), haveColor, 760, 16, rnds2[1]);
            }
        }

        // Hidden first, so a recycled cell does not show the previous character's face while the
        // new texture is fetched.
        MainSprite.SetForceVisible("ch_face", false);
        this.theParent.RequireCharFaceTexture(pe.CharaId, tex =>
            {
                MainSprite.SetForceVisible("ch_face", true);
                MainSprite.SetNewTexture("ch_face", tex);
            });
    }
    public override GameObject ThisGameObject
    {
        get { return gameObject; }
    }

}
