/*
 * Purchase confirmation window for one shop entry. OpenWindow plays the frame animation forwards,
 * and its finish handler fills and reveals the texts. Message entries show an abstract, a
 * description and the time left to receive them; other entries show a title, a description, an
 * item icon and a price with either a cost icon or a yen sign. CloseWindow hides the texts and the
 * icon, plays the animation backwards, then deactivates everything before calling back. MouseProc
 * and BackKeyProcess blink the tapped part and route to CloseWindow, with OnWindowClosedWithSubmit
 * for buy or OnWindowClosedWithClose for close.
 */
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// 購入確認のウィンドウコンポーネント
/// </summary>
public class WindowBuyVerifyRootComponent : LocalMono
{
    public SsSprite MainSprite;
    public TextMesh DetailText;
    public TextMesh TitlePrice;
    public TextMesh TitleDate;
    public TextMesh DescriptionText;

    public CommonFader Fader;

    public System.Action OnWindowClosedWithClose = () => { };
    public System.Action OnWindowClosedWithSubmit = () => { };

    /// <summary>
    /// Puts the window into its hidden starting state; TitleDate is not touched here.
    /// </summary>
    public void InitComponent()
    {
        LssProc.SetGameObjectActive(MainSprite, false);
        this.DetailText.gameObject.SetActive(false);
        this.TitlePrice.gameObject.SetActive(false);
        this.DescriptionText.gameObject.SetActive(false);

        MainSprite.SetForceVisible("manastone_icon", false);
        this.SetGameObjectActive(false);
    }

    public bool OpenWindow(PrefabTableViewDataSource source, int n, System.Action onWindowOpened)
    {
        // Called on every open, before either branch decides what to show.
        WindowMessageCellDisplayRootComponent.SetInitialInvisibleState(MainSprite);

        // With no source, the window opens and reveals its texts as they already are, without
        // filling them.
        if (source == null)
        {
            this.SetGameObjectActive(true);
            LssProc.SetGameObjectActive(MainSprite, true);
            MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
            MainSprite.PlayCount = 1;
            MainSprite.AnimationFinished = sss =>
            {
                this.DetailText.gameObject.SetActive(true);
                this.TitlePrice.gameObject.SetActive(true);
                this.DescriptionText.gameObject.SetActive(true);
                LssProc.ReleaseOnfinished(MainSprite);
                onWindowOpened();
            };
            MainSprite.Play();
            return true;
        }
        else
        {

            var source_ = source.DataSource as ShopItemDataSouce;

            // Returns false without showing anything when the data source is not a shop list or
            // the index is outside 0..Count-1; for example, with 3 entries, n = 3 fails.
            if (source_ == null) { return false; }
            if (n < 0 || n >= source_.Count) { return false; }

            var entry = source_[n];
            NormalShopItemDataEntry ent = entry as NormalShopItemDataEntry;

            this.SetGameObjectActive(true);
            // The price stays hidden during the opening animation; the finish handler decides
            // whether to show it.
            this.TitlePrice.gameObject.SetActive(false);

            LssProc.SetGameObjectActive(MainSprite, true);
            MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
            MainSprite.PlayCount = 1;
            MainSprite.AnimationFinished = sss =>
            {
                // All text and icon choices are made after the animation, so they appear together
                // with the finished frame.
                if (ent.EntryType == ShopItemDataKind.Message)
                {
                    this.DetailText.gameObject.SetActive(true);
                    this.TitlePrice.gameObject.SetActive(false);
                    this.DescriptionText.gameObject.SetActive(true);

                    // Whole days left decide the format. With 1 day 3 hours left, Days = 1 and a
                    // day count is shown; with 23 hours left, Days = 0 and an hours:minutes
                    // display is shown.
                    if (ent.LimitTime.Subtract(System.DateTime.UtcNow).Days >= 1)
                    {
                        setUketoriKigenVisible(MainSprite, true, ent.LimitTime);
                    }
                    else
                    {
                        setUketoriKigenVisible(MainSprite, false, ent.LimitTime);
                    }

                    DetailText.text = ent.Abstract;
                    DescriptionText.text = ent.Descripion;
                }
                else
                {
                    this.DetailText.gameObject.SetActive(true);
                    this.TitlePrice.gameObject.SetActive(true);
                    this.DescriptionText.gameObject.SetActive(true);
                    this.TitlePrice.gameObject.SetActive(true);
                    DetailText.text = ent.Descripion;
                    DescriptionText.text = ent.Title;

                    WindowItemDisplayRootComponent.SetShopItemIconTexture(MainSprite, ent.OriginalEntry.ShopEntryId);

                    // Shop money gets a yen sign and no cost icon. Other items show the bare
                    // number next to an icon picked by cost type.
                    if (ent.EntryType != ShopItemDataKind.ShopMoney)
                    {
                        TitlePrice.text = ent.Price.ToString();
                        if (ent.OriginalEntry.CostType == ShopEntriesMaster.ShopCostType.TicketBill)
                        {
                            MainSprite.SetPictAreaTemporary("manastone_icon", 1632, 440); // チケット
                        }
                        else if (ent.OriginalEntry.CostType == ShopEntriesMaster.ShopCostType.ManaStone)
                        {
                            MainSprite.SetPictAreaTemporary("manastone_icon", 464, 736); // マナエレメント
                        }
                        // The icon is forced visible for any non-money item, keeping its current
                        // picture area when the cost type is neither ticket nor mana stone.
                        MainSprite.SetForceVisible("manastone_icon", true);
                    }
                    else
                    {
                        TitlePrice.text = string.Format("¥{0}", ent.Price);
                    }
                }

                // The release and the caller's callback run last, after the texts are in place.
                LssProc.ReleaseOnfinished(MainSprite);
                onWindowOpened();
            };
            MainSprite.Play();
            return true;
        }
    }

    /// <summary>
    /// Content is hidden before playing backwards, so only the frame animates out. The callback
    /// runs after the sprite and this object are deactivated.
    /// </summary>
    public void CloseWindow(System.Action onWindowClosed)
    {
        this.DetailText.gameObject.SetActive(false);
        this.TitlePrice.gameObject.SetActive(false);
        this.DescriptionText.gameObject.SetActive(false);
        MainSprite.SetForceVisible("manastone_icon", false);

        MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
        MainSprite.PlayCount = 1;
        MainSprite.AnimationFinished = sss =>
        {
            LssProc.SetGameObjectActive(MainSprite, false);
            LssProc.ReleaseOnfinished(MainSprite);

            this.SetGameObjectActive(false);
            onWindowClosed();
        };
        MainSprite.Play();
    }

    /// <summary>
    /// Returns false on every path; buy and close are handled through the blink callbacks.
    /// </summary>
    public bool MouseProc(Vector3 pos)
    {
        if (MainSprite.CheckPointForInput(pos, "bt_close"))
        {
            closeProcess();
        }
        else if (MainSprite.CheckPointForInput(pos, "bt_buy"))
        {
            // The sound and the close wait for the blink to finish, then the buy result goes out
            // through OnWindowClosedWithSubmit.
            LssProc.BlinkSprite(MainSprite, this, "bt_buy", false, () =>
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                this.CloseWindow(OnWindowClosedWithSubmit);
            });
        }

        return false;
    }

    public void BackKeyProcess()
    {
        closeProcess();
    }

    void closeProcess()
    {
        LssProc.BlinkSprite(MainSprite, this, "bt_close_on", false, () =>
        {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
            this.CloseWindow(OnWindowClosedWithClose);
        });
    }

    /// <summary>
    /// Draws the time left into the number parts. With isDaily it shows a day count in the left
    /// pair; otherwise it shows hours in the left pair and minutes in the right pair, separated by
    /// the colon part.
    /// </summary>
    static void setUketoriKigenVisible(SsSprite TargetSprite, bool isDaily, DateTime date)
    {
        if (isDaily)
        {
            TargetSprite.SetForceVisible("colon", false);
            TargetSprite.SetForceVisible("day", true);
            TargetSprite.SetForceVisible("num_l_10", true);
            TargetSprite.SetForceVisible("num_l_1", true);
            TargetSprite.SetForceVisible("num_r_10", false);
            TargetSprite.SetForceVisible("num_r_1", false);

            var left = date.Subtract(DateTime.UtcNow);
            int days = left.Days;
            // The digit count comes from the decimal string: 7 days gives length 1, and 12 days
            // gives length 2.
            int[] rd = days.SplitToDigit(days.ToString().Length);

            // With one digit, the tens slot gets a plain area with no digit and the single digit
            // goes to the ones slot, so 7 reads as 7 rather than 07.
            if (days.ToString().Length == 1)
            {
                TargetSprite.SetPictAreaTemporary("num_l_10", 40, 784);
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, rd[0]);
            }
            else
            {
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_10", 40, 784, 24, rd[0]);
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, rd[1]);
            }
        }
        else
        {
            TargetSprite.SetForceVisible("colon", true);
            TargetSprite.SetForceVisible("day", false);
            TargetSprite.SetForceVisible("num_l_10", true);
            TargetSprite.SetForceVisible("num_l_1", true);
            TargetSprite.SetForceVisible("num_r_10", true);
            TargetSprite.SetForceVisible("num_r_1", true);

            var left = date.Subtract(DateTime.UtcNow);
            // When time is left, TimeSpan.Hours is 0 to 23 and Minutes is 0 to 59, so each fits
            // its two slots; 5 h 40 min fills hours with one digit and minutes with two.
            int hours = left.Hours;
            int[] rhs = hours.SplitToDigit(hours.ToString().Length);
            int minutes = date.Subtract(DateTime.UtcNow).Minutes;
            int[] rms = minutes.SplitToDigit(minutes.ToString().Length);

            if (hours.ToString().Length == 1)
            {
                TargetSprite.SetPictAreaTemporary("num_l_10", 40, 808);
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 808, 24, rhs[0]);
            }
            else
            {
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_10", 40, 808, 24, rhs[0]);
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 808, 24, rhs[1]);
            }

            if (minutes.ToString().Length == 1)
            {
                TargetSprite.SetPictAreaTemporary("num_r_10", 40, 808);
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1", 40, 808, 24, rms[0]);
            }
            else
            {
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_10", 40, 808, 24, rms[0]);
                TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1", 40, 808, 24, rms[1]);
            }
        }
    }
}
