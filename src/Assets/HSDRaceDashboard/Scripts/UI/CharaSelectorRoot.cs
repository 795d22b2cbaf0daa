/*
 * Scrollable table of character rows; each row receives the scene as its data. OnAwake reads the
 * scene to set the scroll range and size the Cursors array, so SetParentScene must run before
 * awake. CheckCellsButton records which part of which row was hit. OnCellTapped then reports the
 * row index together with that part name through OnCharaCellTapped.
 */
using UnityEngine;
using System;

public class CharaSelectorRoot : PrefabTableView {
    public SsSprite CloseButton;
    HSDLocalScene scene;
    public SsSprite[] Cursors;
    public int initCursorIndex;
    public string LatestTouchPoint;
    public SsSprite LatestTouchedSprite;
    public Action<int, string> OnCharaCellTapped = (int n, string s) => { };

    public void SetParentScene(HSDLocalScene s) { scene = s; }

    public override object ProvideDataForCell(int i) {
        return scene;
    }

    public void ReleaseAssetBundleObjects() {
        foreach ( var v in elements ) {
            var el = v as CharaSelScrollCell;
            if ( el == null ) continue;
            el.ReleaseAssetBundleEntries();
        }
        scene.EnsureRelease();
    }

    protected override void OnAwake() {
        base.OnAwake();
        SetMinScrollOffsetY(0);
        var docs = scene.GetLocalDocuments();
        var maxsize = docs.GetCharaCounts();
        // Content height is 200 per row plus 96, 120 and 128, minus the visible height (twice the
        // orthographic size). For example, 5 characters at size 400 give 1000 + 344 - 800 = 544; a
        // negative result is clamped to 0.
        var ofsy = maxsize * 200 + 96 + 120 + 128 - Camera.main.orthographicSize * 2;
        SetMaxScrollOffsetY((int) Mathf.Max(0, ofsy));
        Cursors = new SsSprite [maxsize];
        OnCellTapped = n => {
            OnCharaCellTapped(n, LatestTouchPoint);
        };
    }

    protected override void OnStart() {
        base.OnStart();
        Init();
    }

    public override int MaxCells {
        get {
            var docs = scene.GetLocalDocuments();
            var maxsize = docs.GetCharaCounts();
            // Enough pooled rows to cover the screen at 200 pixels each plus three spares, capped
            // at the character count; a height of 1136 gives 5 + 3 = 8.
            return Mathf.Min(maxsize, Screen.height / 200 + 3);
        }
    }

    public bool CheckCloseButton(Vector3 pos) {
        return CloseButton.CheckPointForInput(pos);
    }

    public bool CheckCellsButton(Vector3 pos) {
        LatestTouchPoint = string.Empty;
        LatestTouchedSprite = null;
        string ret = null;
        // The first row whose hit test returns a non-empty part name wins. Each tested row
        // overwrites LatestTouchedSprite, so on a miss it holds the last row's sprite.
        foreach ( var v in elements ) {
            ret = v.TrySsHitTest(pos, out LatestTouchedSprite);
            if ( !string.IsNullOrEmpty(ret) ) {
                LatestTouchPoint = ret;
                return true;
            }
        }
        return false;
    }
}
