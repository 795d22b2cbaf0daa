/*
 * Shows a detail window for one possessed item. SetActiveAndStart plays the window sprite forward
 * and fills in the name, description, count digits and expiry display, but shows the text only
 * once the opening animation ends. While state is Opened, MouseProc sends taps on bt_close to
 * closeProcess, which the back key also uses. closeProcess blinks the button, plays the sprite in
 * reverse, hides everything and then calls OnCanceled. The expiry is drawn by forcing sprite parts
 * visible or hidden for a day layout or an hours-and-minutes layout, then setting each digit
 * part's picture area.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ShojiItemDetailComponent : LocalMono
{
    public SsSprite itemSprite;
    public TextMesh itemName;
    public TextMesh itemDescription;
    /// <summary>
    /// Item passed to the last SetActiveAndStart. RedrawKigenTimeVisible reads its Kigen, so that
    /// method needs a window to have been opened first.
    /// </summary>
    PossessionItemData targetItemData;

    private List<PossessionItemData> itemData = new List<PossessionItemData>();

    /// <summary>
    /// Called last, after the reverse closing animation finishes. It defaults to a no-op, so
    /// callers need not assign it.
    /// </summary>
    public System.Action OnCanceled = () => { };

    public System.Action OnSubmitted = () => { };

    public void SetItemData(List<PossessionItemData> list)
    {
        itemData = list;
    }

    enum LocalState
    {
        None, Opened
    }
    /// <summary>
    /// MouseProc handles input only when this is Opened. SetActiveAndStart sets it right after
    /// starting the animation, and closeProcess clears it first, so taps during closing are
    /// ignored.
    /// </summary>
    LocalState state = LocalState.None;

    public void SetActiveAndStart(PossessionItemData itemData,System.Action OnWindowOpened)
    {
        targetItemData = itemData;
        gameObject.SetActive(true);
        itemSprite.gameObject.SetActive(true);
        // The sprite renderer is turned on now, but the name and description renderers stay off
        // until the opening animation completes.
        LssProc.SetRendererEnable(itemSprite, true);
        Ext.SetRendererEnable(itemName, false);
        Ext.SetRendererEnable(itemDescription, false);
        itemSprite.PlayDirection = SsAnimePlayDirection.Forward;
        // Rewinding to StartFrame and playing once forward makes the opening animation;
        // closeProcess mirrors this from EndFrame in reverse.
        itemSprite.AnimFrame = itemSprite.StartFrame;
        itemSprite.PlayCount = 1;
        // Replaces any earlier handler. When the single forward play ends, the text objects are
        // shown and OnWindowOpened is called.
        itemSprite.AnimationFinished = (sss) =>
        {
            itemName.gameObject.SetActive(true);
            itemDescription.gameObject.SetActive(true);
            Ext.SetRendererEnable(itemName, true);
            Ext.SetRendererEnable(itemDescription, true);
            OnWindowOpened();
        };
        itemSprite.Play();

        // Chooses the expiry layout by comparing Kigen with DateTime.UtcNow. An expiry at least
        // one whole day away gives Day, less than that (including already passed) gives Hour, and
        // no expiry gives None. For example, 1 day 3 hours ahead makes Days 1, so Day; 23 hours
        // ahead makes Days 0, so Hour.
        if (itemData.HasKigen) {
            if (itemData.Kigen.Subtract(DateTime.UtcNow).Days >= 1)
            {
                SetItemDetails(itemData, false, true);

            }
            else
            {
                SetItemDetails(itemData, true, false);
            }
        } else
        {
            SetItemDetails(itemData, false, false);
        }
        state = LocalState.Opened;
    }

    public void BackKeyProcess()
    {
        closeProcess();
    }

    void closeProcess()
    {
        // State is cleared and the text hidden before the blink; the reverse play starts only in
        // the blink's completion callback.
        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
        state = LocalState.None;
        itemName.gameObject.SetActive(false);
        itemDescription.gameObject.SetActive(false);
        LssProc.BlinkSprite(itemSprite, this, "bt_close_on", false, () =>
        {
            itemSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            itemSprite.AnimFrame = itemSprite.EndFrame;
            itemSprite.PlayCount = 1;
            // When the reverse play ends, ReleaseOnfinished is called on the sprite, then the
            // window and sprite are hidden, and OnCanceled runs last.
            itemSprite.AnimationFinished = (s) =>
            {
                LssProc.ReleaseOnfinished(itemSprite);
                gameObject.SetActive(false);
                itemSprite.gameObject.SetActive(false);
                OnCanceled();
            };
            itemSprite.Play();
        });
    }

    /// <summary>
    /// Returns true only when the window is Opened and the point hits the bt_close part, which
    /// starts closing. Returns false otherwise.
    /// </summary>
    public bool MouseProc(Vector3 v)
    {
        if (state != LocalState.Opened)
        {
            return false;
        }

        if(itemSprite.CheckPointForInput(v,"bt_close"))
        {
            closeProcess();
            return true;
        }
        return false;
    }

    public void SetItemDetails(PossessionItemData itemData, bool isHourVisible, bool isDateVisible)
    {
        Debug.Log("itemid = " + itemData.relatedMasterData.ItemID.ToString() + "itemName = " + itemData.relatedMasterData.ItemName);
        // Name and description are overwritten only when non-null, so a null value keeps the text
        // left from the previous item.
        if (itemData.relatedMasterData.ItemName != null)
        {
            itemName.text = itemData.relatedMasterData.ItemName;
        }
        if(itemData.relatedMasterData.ItemDescription != null)
        {
            // The held count follows the description on a new line; description "Potion" with
            // Kosuu 5 gives "Potion\n（所持数 5個）".
            itemDescription.text = string.Format("{0}\n（所持数 {1}個）", itemData.relatedMasterData.ItemDescription, itemData.Kosuu);
        }
        var itemImage = PossesionRootComponent.GetItemImagePath(itemData.relatedMasterData.IconName);
        Debug.Log(string.Format("itemData.relatedMasterData.IconName = {0}", itemData.relatedMasterData.IconName));
        itemSprite.SetNewTexture("icon_pos", Resources.Load<Texture2D>(itemImage));
        // Two digit parts show the count, so it is capped at 99: Kosuu 150 shows as 99 while the
        // description text still says 150.
        int checkedIndex = itemData.Kosuu <= 99 ? itemData.Kosuu : 99;
        int[] digit2 = SystemExt.SplitToTrimmedDigit(checkedIndex, 2);
        // digit2[0] feeds the tens part and digit2[1] the ones part.
        itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_pos_10", 0, 552, 16,digit2[0]);
        itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_pos_1", 0, 552, 16,digit2[1]);
        // isDateVisible wins when both flags are true.
        if (isDateVisible)
        {
            setKigenVisible(itemData, itemSprite, KigenVisibleState.Day);
            
        } else if(isHourVisible)
        {
            setKigenVisible(itemData, itemSprite, KigenVisibleState.Hour);
        } else
        {
            setKigenVisible(itemData, itemSprite, KigenVisibleState.None);
        }

    }

    /// <summary>
    /// Recomputes the time left until targetItemData.Kigen and rewrites the num_l and num_r digit
    /// parts without changing which parts are visible. The day digits are written to num_l first
    /// and then overwritten by the hour digits below.
    /// </summary>
    public void RedrawKigenTimeVisible()
    {
        var ts1 = targetItemData.Kigen.Subtract(DateTime.UtcNow);

        int days = ts1.Days;
        // Splits into as many digits as days has, so a single-digit count is read from index 0
        // here. setKigenVisible instead always splits into two digits and reads index 1.
        int[] daysArray = SystemExt.SplitToDigit(days, days.ToString().Length);
        // A single-digit count sets the tens part to the (40, 784) area with no digit and draws
        // the ones digit. Zero or less sets both parts with no digit.
        if (days < 10)
        {
            if (days > 0)
            {
                itemSprite.SetPictAreaTemporary("num_l_10", 40, 784);
                itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, daysArray[0]);
            } else
            {
                itemSprite.SetPictAreaTemporary("num_l_10", 40, 784);
                itemSprite.SetPictAreaTemporary("num_l_1", 40, 784);
            }
            

        }
        else
        {
            
            itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_10", 40, 784, 24, daysArray[0]);
            itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, daysArray[1]);
        }

        // Hours and Minutes are TimeSpan components, not totals: 1 day 5 hours 7 minutes left
        // gives hours 5 and mins1 7.
        var ts = targetItemData.Kigen.Subtract(DateTime.UtcNow);
        int hours = ts.Hours;
        int[] hoursArray = SystemExt.SplitToDigit(hours, hours.ToString().Length);
        int mins1 = targetItemData.Kigen.Subtract(DateTime.UtcNow).Minutes;
        int[] minsArray = SystemExt.SplitToDigit(mins1, mins1.ToString().Length);


        // The hour digits go to the same num_l parts as the days above, using the y 808 area.
        if (hours < 10)
        {
            if (hours > 0)
            {
                itemSprite.SetPictAreaTemporary("num_l_10", 40, 808);
                itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 808, 24, hoursArray[0]);
            } else
            {
                itemSprite.SetPictAreaTemporary("num_l_10", 40, 808);
                itemSprite.SetPictAreaTemporary("num_l_1", 40, 808);
            }
            
        }
        else
        {
            itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_10", 40, 808, 24, hoursArray[0]);
            itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 808, 24, hoursArray[1]);
        }
        // Minutes use the num_r parts with the same single-digit and zero handling as hours.
        if (mins1 < 10)
        {
            if (mins1 > 0)
            {
                itemSprite.SetPictAreaTemporary("num_r_10", 40, 808);
                itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1", 40, 808, 24, minsArray[0]);
            } else
            {
                itemSprite.SetPictAreaTemporary("num_r_10", 40, 808);
                itemSprite.SetPictAreaTemporary("num_r_1", 40, 808);
            }
            
        }
        else
        {
            itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_10", 40, 808, 24, minsArray[0]);
            itemSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1", 40, 808, 24, minsArray[1]);
        }
    }

    /// <summary>
    /// None hides every expiry part. Day shows a day count. Hour shows hours and minutes with the
    /// colon part.
    /// </summary>
    public enum KigenVisibleState
    {
        None,
        Day,
        Hour
    }

    /// <summary>
    /// The None case forces all eight expiry parts hidden. Day and Hour instead give part 6 a
    /// different picture area (y 528 or 552) without changing its visibility, then fill in the
    /// digits for the parts they show.
    /// </summary>
    void setKigenVisible(PossessionItemData itemData, SsSprite TargetSprite, KigenVisibleState state)
    {
        switch (state)
        {
            case KigenVisibleState.None:
                TargetSprite.SetForceVisible("text_limit", false);
                TargetSprite.SetForceVisible("part 6", false);
                TargetSprite.SetForceVisible("colon", false);
                TargetSprite.SetForceVisible("day", false);
                TargetSprite.SetForceVisible("num_l_10", false);
                TargetSprite.SetForceVisible("num_l_1", false);
                TargetSprite.SetForceVisible("num_r_10", false);
                TargetSprite.SetForceVisible("num_r_1", false);
                break;
            case KigenVisibleState.Day:
                TargetSprite.SetForceVisible("text_limit", true);
                TargetSprite.SetPictAreaTemporary("part 6", 416, 528);
                TargetSprite.SetForceVisible("colon", false);
                TargetSprite.SetForceVisible("day", true);
                TargetSprite.SetForceVisible("num_l_10", true);
                TargetSprite.SetForceVisible("num_l_1", true);
                TargetSprite.SetForceVisible("num_r_10", false);
                TargetSprite.SetForceVisible("num_r_1", false);
                var ts1 = itemData.Kigen.Subtract(DateTime.UtcNow);

                int days = ts1.Days;
                // Split into exactly two digits, read as tens at index 0 and ones at index 1. Days
                // 3 sets the tens part with no digit and the ones digit to 3; days 12 shows 1 and
                // 2.
                int[] daysArray = SystemExt.SplitToDigit(days, 2);
                if (days < 10)
                {
                    // From SetActiveAndStart this case runs only with Days of at least 1, so the
                    // zero branch is reached only through other callers of SetItemDetails.
                    if (days > 0)
                    {
                        TargetSprite.SetPictAreaTemporary("num_l_10", 40, 784);
                        TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, daysArray[1]);
                    } else
                    {
                        TargetSprite.SetPictAreaTemporary("num_l_10", 40, 784);
                        TargetSprite.SetPictAreaTemporary("num_l_1", 40, 784);
                    }
                   

                }
                else
                {
                    
                    TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_10", 40, 784, 24, daysArray[0]);
                    TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, daysArray[1]);
                }


                break;
            case KigenVisibleState.Hour:
                TargetSprite.SetForceVisible("text_limit", false);
                TargetSprite.SetPictAreaTemporary("part 6", 416, 552);
                TargetSprite.SetForceVisible("colon", true);
                TargetSprite.SetForceVisible("day", false);
                TargetSprite.SetForceVisible("num_l_10", true);
                TargetSprite.SetForceVisible("num_l_1", true);
                TargetSprite.SetForceVisible("num_r_10", true);
                TargetSprite.SetForceVisible("num_r_1", true);

                // From SetActiveAndStart this case runs with under a day left, so hours is 0–23,
                // and both values turn negative once the expiry has passed. For 5 hours 30 minutes
                // left, hours 5 sets the ones digit to 5, and mins 30 gives digits 3 and 0.
                var ts = itemData.Kigen.Subtract(DateTime.UtcNow);
                int hours = ts.Hours;
                int[] hoursArray = SystemExt.SplitToDigit(hours, 2);
                int mins = itemData.Kigen.Subtract(DateTime.UtcNow).Minutes;
                int[] minsArray = SystemExt.SplitToDigit(mins, 2);

                Debug.Log(string.Format("Hours = {0}", hours));
                Debug.Log(string.Format("Minutes = {0}", mins));
                
                    // Zero or negative values take the no-digit branch for both parts.
                    if (hours < 10)
                    {
                    if(hours > 0)
                    {
                        TargetSprite.SetPictAreaTemporary("num_l_10", 40, 808);
                        TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 808, 24, hoursArray[1]);
                    } else
                    {
                        TargetSprite.SetPictAreaTemporary("num_l_10", 40, 808);
                        TargetSprite.SetPictAreaTemporary("num_l_1", 40, 808);
                    }
                       
                    }
                    else
                    {
                        TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_10", 40, 808, 24, hoursArray[0]);
                        TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 808, 24, hoursArray[1]);
                    }
                    if (mins < 10)
                    {
                    if(mins > 0)
                    {
                        TargetSprite.SetPictAreaTemporary("num_r_10", 40, 808);
                        TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1", 40, 808, 24, minsArray[1]);
                    } else
                    {
                        TargetSprite.SetPictAreaTemporary("num_r_10", 40, 808);
                        TargetSprite.SetPictAreaTemporary("num_r_1", 40, 808);
                    }
                       
                    }
                    else
                    {
                        TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_10", 40, 808, 24, minsArray[0]);
                        TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_r_1", 40, 808, 24, minsArray[1]);
                    }
                break;


        }
    }


}
