/*
 * Pages a list of owned items into a grid of 25 cells, each drawn as numbered parts of MainSprite.
 * SetItemData has to come before OnStart, because OnStart derives MaxPage from the list and draws
 * the first page. Setting data later does not recompute MaxPage. RedrawPage first draws icons and
 * counts, then the expiry countdowns, then shows or hides the page buttons. MouseProc handles
 * taps: a page button blinks, plays a sound, moves the page with wrap-around and redraws. A filled
 * cell blinks and passes its slot and item to OnCellTapped. Part names use the one-based slot
 * formatted as two digits, such as "icon_item01".
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PossesionRootComponent : LocalMono {
    /// <summary>
    /// Cells per page. List index i is drawn in slot i % 25, and that slot's parts are named with
    /// the numbers 01 to 25.
    /// </summary>
    private const int maxIconNum = 25;
    public int PrevPage;
    public int CurrentPage;
    /// <summary>
    /// This is the highest zero-based page index, not a page count. The default of 9 is overwritten
    /// in OnStart.
    /// </summary>
    public int MaxPage = 9;
    public HSDLocalDocuments Doc;

    public SsSprite NextPageButton;
    public SsSprite PrevPageButton;
    private List<PossessionItemData> itemData = new List<PossessionItemData>();

    //全体のBackgroundSprite
    public SsSprite MainSprite;
    /// <summary>
    /// The default is an empty lambda, so CanCellTapped can invoke it without a null check.
    /// </summary>
    public Action<int, PossessionItemData> OnCellTapped = ( n, p ) => { };
    public SsSprite BackButton;
    private string[] prevNextBtnParts = {"part 1", "part 2"};

    static readonly System.DateTime UNIX_EPOCH = UnixEpochTimeLogic.UnixEpoch;

    public void SetItemData(List<PossessionItemData> list) {
        this.itemData = list;
    }
    protected override void OnStart() {
        base.OnStart();
        // MaxPage is fixed from itemData at this point, and only OnStart sets it.
        MaxPage = getMaxPage();
        RedrawPage();
    }
    public void RedrawTimeVisuble() {
        // Covers the 25 list indices of the current page. Page 1, for example, covers indices 25
        // to 49 in slots 0 to 24. Slots past the end of the list hide both countdown groups.
        int currentPageTop = CurrentPage * maxIconNum;
        for (int i = currentPageTop; i <  (CurrentPage + 1) * maxIconNum; i++) {
            int pos = i % maxIconNum;
            if (i < itemData.Count) {
                // Both countdown groups are unhidden first. For items with an expiry,
                // setNokorijikan then hides whichever group does not apply.
                setNokorijikanHideFlag(pos, false);
                setNokoriNissuuHideFlag(pos, false);
                if (itemData[i].HasKigen) {
                    setNokorijikan(pos, itemData[i].Kigen);

                } else {
                    setNokorijikanHideFlag(pos, true);
                    setNokoriNissuuHideFlag(pos, true);
                }
            }
            else {
                setNokorijikanHideFlag(pos, true);
                setNokoriNissuuHideFlag(pos, true);
            }
        }
    }

    /**
     * アイコンの表示に関する設定を現在のページに反映させます
     */ 
    public void RedrawIconVisible() {
        // Page numbers are shown one-based. With CurrentPage 0 and MaxPage 2, it draws 1 and 3.
        setPage(CurrentPage + 1, MaxPage + 1);

        int currentPageTop = this.CurrentPage * maxIconNum;
        for (int i = currentPageTop; i < (this.CurrentPage + 1) * maxIconNum; i++) {
            int pos = i % maxIconNum;
            if (i < itemData.Count) {
                setShojisuuHideFlag(pos, false);
                setItemIconHideFlag(pos, false);
                setShojisuu(pos, itemData[i].Kosuu);
                setItemIcon(pos);
            }
            else {
                setShojisuuHideFlag(pos, true);
                setItemIconHideFlag(pos, true);
            }
         }
    }
    /**
     * ページに制約する表示内容一通りを反映させます。
     */
    public void RedrawPage() {
        RedrawIconVisible();
        RedrawTimeVisuble();
        this.setActivePrevNextButton();
    }

    private int getMaxPage() {
        // The result is an integer division. For example, 25 items give 24 / 25 = 0, so there is
        // one page, and 26 items give 1. An empty list gives -1 / 25, which C# truncates to 0.
        return (itemData.Count - 1) / maxIconNum;
    }
    public void MovePage(int move) {
        PrevPage = CurrentPage;
        int page = CurrentPage + move;
        
        // Wraps backwards. With MaxPage 2, page -1 becomes 2.
        while (page < 0) {
            page += MaxPage + 1;
        }
        // Wraps forwards. With MaxPage 2, page 3 becomes 3 % 3 = 0.
        if (page > MaxPage) {
            page %= (MaxPage + 1);
        }

        //新しいページをセット
        this.CurrentPage = page;
    }
   
    public bool CheckBackButton(Vector3 v) {
        return this.BackButton.CheckPointForInput(v);
    }
    private void setNokorijikanHideFlag(int n, bool hide) {
        this.MainSprite.SetHideFlagTemporary(string.Format("ato_h{0:D2}", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("time_{0:D2}", (n + 1)), 0, hide);

        this.MainSprite.SetHideFlagTemporary(string.Format("num_h{0:D2}_10", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("num_h{0:D2}_1", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("num_m{0:D2}_10", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("num_m{0:D2}_1", (n + 1)), 0, hide);
    }
    private void setNokoriNissuuHideFlag(int n, bool hide) {

        this.MainSprite.SetHideFlagTemporary(string.Format("ato_{0:D2}", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("day_{0:D2}", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("num_d{0:D2}_10", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("num_d{0:D2}_1", (n + 1)), 0, hide);
    }
    private void setShojisuuHideFlag(int n, bool hide) {
        this.MainSprite.SetHideFlagTemporary(string.Format("multiply_{0:D2}", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("m_num{0:D2}_10", (n + 1)), 0, hide);
        this.MainSprite.SetHideFlagTemporary(string.Format("m_num{0:D2}_1", (n + 1)), 0, hide);
    }

    public static string GetItemImagePath(string fileName) {
        return string.Format("ItemImage/{0}", fileName);

    }
    public static Texture GetItemImageResourceTexture(string relPath) {
        return Resources.Load<Texture>(GetItemImagePath(relPath));
    }
    private void setItemIcon(int n) {
        // Recomputes the list index from the slot, so this relies on CurrentPage not changing
        // between the visibility check and this call.
        int index = CurrentPage * maxIconNum + n;
        // Items without master data keep whatever texture the cell already has.
        if (itemData[index].relatedMasterData == null) {
            return;
        }
        var image = GetItemImagePath(itemData[index].relatedMasterData.IconName);
        MainSprite.SetNewTexture(string.Format("icon_item{0:D2}", (n + 1)), Resources.Load<Texture2D>(image));
    }
    public static Texture2D GetSpecialItemTexture(int no0to) {
        // The number is offset by 100 and padded to three digits, so 0 loads
        // "ItemImage/expen_item_icon_100".
        return Resources.Load<Texture2D>(string.Format("ItemImage/expen_item_icon_{0:D3}", no0to + 100));
    }
    public static Texture2D GetConsumableItemTexture(string fullName) {
        return Resources.Load<Texture2D>(string.Format("ItemImage/{0}", fullName));
    }
    private void setItemIconHideFlag(int n, bool hide) {
        this.MainSprite.SetHideFlagTemporary(string.Format("icon_item{0:D2}", (n + 1)), 0, hide);

    }
    private void setActivePrevNextButton() {
        // With a single page (MaxPage 0), both page buttons are hidden.
        if (this.MaxPage <= 0 ) {

            LssProc.SetGameObjectActive(this.PrevPageButton, false);
            LssProc.SetGameObjectActive(this.NextPageButton, false);
        } else {
            LssProc.SetGameObjectActive(this.PrevPageButton, true);
            LssProc.SetGameObjectActive(this.NextPageButton, true);
        }
    }
    private void setNokorijikan(int n, DateTime kigen) {
        // Remaining time is measured against UtcNow, so Kigen is compared as UTC. The (int) cast
        // truncates, so 1 day 23 hours shows 1 day, and 23 hours gives 0 and falls to the
        // hours-and-minutes branch.
        var timeSpan = kigen - DateTime.UtcNow;
        int totalDays = (int)timeSpan.TotalDays;
        int i = n + 1;
        if (totalDays > 0) {
            this.setNokorijikanHideFlag(n, true);
            this.setNokoriNissuuHideFlag(n, false);

            var s1ID = string.Format("num_d{0:D2}_10", i);
            var s2ID = string.Format("num_d{0:D2}_1", i);

            int px = 40;
            int py = 784;
            int size = 24;
            var split = SystemExt.SplitToTrimmedDigit(totalDays, 2);
            var d10 = split[0];
            var d1 = split[1];
            MainSprite.SetPictAreaTemporaryForTrimmedDigit(s1ID, px, py, size, d10);
            MainSprite.SetPictAreaTemporaryForTrimmedDigit(s2ID, px, py, size, d1);
        } else {
            this.setNokorijikanHideFlag(n, false);
            this.setNokoriNissuuHideFlag(n, true);

            // Minutes are taken from what is left after the whole hours. With 5 h 42 m left,
            // totalHours is 5, and kigen minus 5 hours is 42 minutes ahead, so totalMinutes is 42.
            var totalHours = (int)((kigen - DateTime.UtcNow).TotalHours);
            var hourLeftAndHalfOk = kigen.AddHours(-totalHours);
            var totalMinutes = (int)(hourLeftAndHalfOk - DateTime.UtcNow).TotalMinutes;

            // These part names match the ones setNokorijikanHideFlag unhid just above for this
            // slot.
            var h10ID = string.Format("num_h{0:D2}_10", i);
            var h1ID = string.Format("num_h{0:D2}_1", i);
            var m10ID = string.Format("num_m{0:D2}_10", i);
            var m1ID = string.Format("num_m{0:D2}_1", i);
            int px = 40;
            int py = 808;
            int size = 24;
            
            var split = SystemExt.SplitToDigit(totalHours, 2);
            var hour10value = split[0];
            var hour1value = split[1];
            var split2 = SystemExt.SplitToDigit(totalMinutes, 2);
            var m10value = split2[0];
            var m1value = split2[1];
            MainSprite.SetPictAreaTemporaryForDigit(h10ID, px, py, size, hour10value);
            MainSprite.SetPictAreaTemporaryForDigit(h1ID, px, py, size, hour1value);
            MainSprite.SetPictAreaTemporaryForDigit(m10ID, px, py, size, m10value);
            MainSprite.SetPictAreaTemporaryForDigit(m1ID, px, py, size, m1value);
        }
    }
    private void setShojisuu(int n, int kosuu) {
        // Counts above 99 are drawn as 99, because each cell has only a tens part and a ones part.
        var MaxDrawSho = 99;
        if (kosuu > MaxDrawSho) {
            kosuu = MaxDrawSho;
        }

        var s1ID = string.Format("m_num{0:D2}_10", (n + 1));
        var s2ID = string.Format("m_num{0:D2}_1", (n + 1));

        int px = 0;
        int py = 552;
        int size = 16;
        // Splitting 7 this way fills "m_numNN_10" from split[0] and "m_numNN_1" from split[1].
        var split = SystemExt.SplitToTrimmedDigit(kosuu, 2);
        var shojisu10 = split[0];
        var shojisu = split[1];
        MainSprite.SetPictAreaTemporaryForTrimmedDigit(s1ID, px, py, size, shojisu10);
        MainSprite.SetPictAreaTemporaryForTrimmedDigit(s2ID, px, py, size, shojisu);

    }

    /// <summary>
    /// bunshi is the current one-based page and goes to the "large" parts. bunbo is the page count
    /// and goes to the "small" parts.
    /// </summary>
    private void setPage(int bunshi, int bunbo) {
        string s1ID = "page_num_large10";
        string s2ID = "page_num_large1";

        int px = 256;
        int py = 704;
        int size = 24;
        var split = SystemExt.SplitToDigit(bunshi, 2);
        var large10 = split[0];
        var large1 = split[1];
        this.MainSprite.SetPictAreaTemporaryForDigit(s1ID, px, py, size, large10);
        this.MainSprite.SetPictAreaTemporaryForDigit(s2ID, px, py, size, large1);

        s1ID = "page_num_small10";
        s2ID = "page_num_small1";

        px = 0;
        py = 552;
        size = 16;
        var split2 = SystemExt.SplitToDigit(bunbo, 2);
        var small10 = split2[0];
        var small1 = split2[1];
        this.MainSprite.SetPictAreaTemporaryForDigit(s1ID, px, py, size, small10);
        this.MainSprite.SetPictAreaTemporaryForDigit(s2ID, px, py, size, small1);

    }
    public bool MouseProc(Vector3 v) {

        if (PrevPageButton.CheckPointForInput(v)) {
            // With only one page, the tap is still reported as handled but does nothing.
            if (MaxPage == 0) {
                return true;
            }


            // The page changes only inside the blink callback, so the move and redraw happen after
            // the blink finishes.
            LssProc.BlinkSpritesForUI(PrevPageButton, this, prevNextBtnParts, () => {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE03);
                MovePage(-1);
                RedrawPage();
            });
            
            return true;
        }
        if (NextPageButton.CheckPointForInput(v)) {
            if (MaxPage == 0) {
                return true;
            }

            LssProc.BlinkSpritesForUI(NextPageButton, this, prevNextBtnParts, () => {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE03);
                 MovePage(1);
                RedrawPage();
            });
            
            return true;
        }

        // アイコン枠タップ
        if (MainSprite.CheckPointForInput(v, "icon_base01")) return CanCellTapped(0);
        if (MainSprite.CheckPointForInput(v, "icon_base02")) return CanCellTapped(1);
        if (MainSprite.CheckPointForInput(v, "icon_base03")) return CanCellTapped(2);
        if (MainSprite.CheckPointForInput(v, "icon_base04")) return CanCellTapped(3);
        if (MainSprite.CheckPointForInput(v, "icon_base05")) return CanCellTapped(4);

        if (MainSprite.CheckPointForInput(v, "icon_base06")) return CanCellTapped(5);
        if (MainSprite.CheckPointForInput(v, "icon_base07")) return CanCellTapped(6);
        if (MainSprite.CheckPointForInput(v, "icon_base08")) return CanCellTapped(7);
        if (MainSprite.CheckPointForInput(v, "icon_base09")) return CanCellTapped(8);
        if (MainSprite.CheckPointForInput(v, "icon_base10")) return CanCellTapped(9);

        if (MainSprite.CheckPointForInput(v, "icon_base11")) return CanCellTapped(10);
        if (MainSprite.CheckPointForInput(v, "icon_base12")) return CanCellTapped(11);
        if (MainSprite.CheckPointForInput(v, "icon_base13")) return CanCellTapped(12);
        if (MainSprite.CheckPointForInput(v, "icon_base14")) return CanCellTapped(13);
        if (MainSprite.CheckPointForInput(v, "icon_base15")) return CanCellTapped(14);

        if (MainSprite.CheckPointForInput(v, "icon_base16")) return CanCellTapped(15);
        if (MainSprite.CheckPointForInput(v, "icon_base17")) return CanCellTapped(16);
        if (MainSprite.CheckPointForInput(v, "icon_base18")) return CanCellTapped(17);
        if (MainSprite.CheckPointForInput(v, "icon_base19")) return CanCellTapped(18);
        if (MainSprite.CheckPointForInput(v, "icon_base20")) return CanCellTapped(19);

        if (MainSprite.CheckPointForInput(v, "icon_base21")) return CanCellTapped(20);
        if (MainSprite.CheckPointForInput(v, "icon_base22")) return CanCellTapped(21);
        if (MainSprite.CheckPointForInput(v, "icon_base23")) return CanCellTapped(22);
        if (MainSprite.CheckPointForInput(v, "icon_base24")) return CanCellTapped(23);
        if (MainSprite.CheckPointForInput(v, "icon_base25")) return CanCellTapped(24);
        return false;
    }

    bool CanCellTapped (int TappedPlace) {
        int index = CurrentPage * maxIconNum + TappedPlace;
        // This requires index < Count. With 30 items on page 1, slot 4 (index 29) is accepted and
        // slot 5 (index 30) is rejected.
        if (index + 1 <= itemData.Count && itemData.Count > 0) {
            var blinkTargets = new string[2];
            blinkTargets[0] = string.Format("icon_base{0:D2}", TappedPlace + 1);
            blinkTargets[1] = string.Format("icon_item{0:D2}", TappedPlace + 1);
            // Both the cell frame and its icon blink, and the callback runs after the blink.
            LssProc.BlinkSpritesForUI(MainSprite, this, blinkTargets, () => { 
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
                // The slot position within the page is passed first, not the list index. The item
                // is read from itemData when the blink ends.
                OnCellTapped(TappedPlace, itemData[index]);
            });
            return true;
        }
        return false;
    }
}
