/*
 * Runs the screen that lists tactics groups. OnStart hides the screen and wires cell taps, and
 * OpenTacticsGroupSet sizes the scroll range, fills the table with one row per group and shows it.
 * OnFrame, called by the owner each frame, routes input according to lState, so nothing reacts
 * while the state is None or Closing. Tapping a row blinks it, plays a sound, hides this screen
 * and opens TacticsListSetComponent with that group's entries, then raises WhenMovePage. The close
 * button blinks, hides everything and raises OnClosed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TacticsGroupListSetComponent
    : LocalMono
{
    public PrefabTableView Root;
    public Window01Component Win01;
    public TacticsListSetComponent TacticsSet;
    public SsSprite CloseButon;
    public SsSprite HeaderBanner;
    public bool SomeWindowOpened;
    public SsSprite CaravanLvForMessageBanner;

    /// <summary>
    /// Has an empty default so it can be invoked without a null check.
    /// </summary>
    public System.Action OnClosed = () => { };

    private LocalState lState;
    private ImportTacticsGroup tg;
    private HSDLocalScene scene;
    public System.Action WhenMovePage = () => { };

    /// <summary>
    /// Init
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        HeaderBanner.SetPictAreaTemporary("title", 0, 0);
        CaravanScene.SetCaravanLvDisplay(this.CaravanLvForMessageBanner);
        Root.ResetAll();
        Root.SetMouseRelease();

        // n is the tapped cell index; the work waits until the mouse is released.
        Root.OnCellTapped = (n) =>
        {
            InputExt.MouseProcessIfUpMultiKeyCallback(Camera.main, (pos) => {
                SsSprite hitSprite = null;
                var dataname = Root.TryHitTestAllCell(pos, out hitSprite);
                var sample = dataname.ToString();

                TacticsGroupDataSource tacticsGroup = Root.DataSource.DataSource as TacticsGroupDataSource;

                //最大表示数以上の値はフィルタアウト
                if (n + 1 > tacticsGroup.Count)
                {
                    return;
                }

                // The page switch runs only after the blink finishes.
                LssProc.BlinkWholeSprite(hitSprite, this, false, () => {
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                    moveToNextPage(tacticsGroup[n]);
                });
            });
        };

        Root.gameObject.SetActive(false);
        CloseButon.gameObject.SetActive(false);
        HeaderBanner.SetGameObjectActive(false);
        CaravanLvForMessageBanner.SetGameObjectActive(false);
        // Starts closed, so OnFrame ignores input until OpenTacticsGroupSet switches to Listing.
        lState = LocalState.Closing;
    }

    public void OpenTacticsGroupSet(Dictionary<TacticsEntriesMaster.TacticsGroup, List<TacticsEntriesMaster.TacticsEntry>> source, HSDLocalScene s)
    {
        lState = LocalState.Listing;

        scene = s;
        int num = source.Keys.Count;
        // Content height is 120 per group, and the visible height is the camera's full
        // orthographic height minus 280; the excess becomes the scroll range. Example: four groups
        // give 480, and an orthographic size of 300 gives a visible height of 320, so the maximum
        // offset is 160. When all rows fit, the range is clamped to 0.
        float chahei = num * 120f;
        float dispHei = Camera.main.orthographicSize * 2f - 360f + 80f;
        Root.SetMaxScrollOffsetY((int)Mathf.Max(0f, chahei - dispHei));
        Root.SetMinScrollOffsetY(0);

        Root.gameObject.SetActive(true);
        tg = new ImportTacticsGroup();
        tg.ImportData(source);
        this.SetDocuments(tg);

        this.CloseButon.gameObject.SetActive(true);
        HeaderBanner.SetGameObjectActive(true);
        CaravanLvForMessageBanner.SetGameObjectActive(true);
    }

    public void OnFrame()
    {
        switch (lState)
        {
            case LocalState.Listing:
                {
                    this.SomeWindowOpened = false;
                    if (InputExt.MouseProcessIfDown(Camera.main, this.CloseButon.CheckPointForInput))
                    {
                        // The break skips touch and table processing on the frame the close button
                        // is pressed.
                        backProcess();
                        break;
                    }
                    LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", new Camera[] { Camera.main });
                    Root.OnFrame();
                }
                break;
            // Forwards the back key and presses to Win01; nothing in this class sets this state.
            case LocalState.Detail:
                {
                    if (InputExt.IfBackKeyProcess())
                    {
                        Win01.BackKeyProcess();
                        return;
                    }
                    InputExt.MouseProcessIfDown(Camera.main, Win01.MouseProc);
                }
                break;
        }
    }

    /// <summary>
    /// 戻る
    /// </summary>
    public void BackKeyProcess()
    {
        backProcess();
    }

    private void backProcess()
    {
        // Setting None during the blink blocks further input; Closing is set only when the blink
        // finishes.
        lState = LocalState.None;
        LssProc.BlinkSprite(CloseButon, this, string.Empty, false,
        () =>
        {
            lState = LocalState.Closing;
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
            this.Root.gameObject.SetActive(false);
            this.CloseButon.gameObject.SetActive(false);
            HeaderBanner.SetGameObjectActive(false);
            CaravanLvForMessageBanner.SetGameObjectActive(false);
            OnClosed();
        });
    }

    private void moveToNextPage(TacticsEntriesMaster.TacticsGroup group)
    {
        // Switches to Closing at once, because the tap blink has already finished.
        lState = LocalState.Closing;
        this.Root.gameObject.SetActive(false);
        this.CloseButon.gameObject.SetActive(false);
        HeaderBanner.SetGameObjectActive(false);
        CaravanLvForMessageBanner.SetGameObjectActive(false);
        List<TacticsEntriesMaster.TacticsEntry> entries = TacticsEntriesMaster.TheInstance.TacticsEntries[group];
        TacticsSet.OpenTacticsSet(entries, scene);
        WhenMovePage();
    }

    public void SetDocuments(ImportTacticsGroup group)
    {
        Root.SetData(group);
    }

    private enum LocalState
    {
        None,
        Closing,
        Listing,
        Detail
    }
}

/// <summary>
/// A data source with one row per key of the given dictionary, in the dictionary's enumeration
/// order.
/// </summary>
public class ImportTacticsGroup : TacticsGroupDataSource
{
    public void ImportData(Dictionary<TacticsEntriesMaster.TacticsGroup, System.Collections.Generic.List<TacticsEntriesMaster.TacticsEntry>> source)
    {
        foreach (var key in source)
        {
            TacticsEntriesMaster.TacticsGroup group = key.Key;
            Add(group);
        }
    }
}
