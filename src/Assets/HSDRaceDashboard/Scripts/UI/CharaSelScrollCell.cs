/*
 * Shows one character in a recyclable scroll-list row: face icon, HP gauge, level, equipment
 * icons, and a cursor on the current character. The table view passes the scene through
 * OnCreateWithSetData, then calls OnCreate or OnRecycle with a row index. OnCreate hides the row
 * when no character exists at that index. Otherwise it requests the face and equipment asset
 * bundles and fills the sprite parts in the load callback. The loaded paths are remembered so
 * ReleaseAssetBundleEntries can drop their reference counts when the row is emptied or the list
 * releases its assets.
 */
using UnityEngine;

public class CharaSelScrollCell : LocalMonoPrefabCellBase {
    public SsSprite StatusCellBase;
    public SsSprite HPGauge;
    public SsSprite Cursor;
    public TextMesh Contents;
    public SsItemStatsEffectLayer EffectLayer;
    public Material ItemBaseMaterialForTexture;
    HSDLocalScene scene;
    CharaSelectorRoot theParent;
    string currentFaceRelPath;
    string[] currentEquipRelPath;
    /// <summary>
    /// The out sprite is always the status cell, even on a miss; CharaSelectorRoot treats a
    /// non-empty returned part name as a hit and stores it as LatestTouchPoint.
    /// </summary>
    public override string TrySsHitTest(Vector3 pos, out SsSprite sprite) {
        sprite = StatusCellBase;
        return StatusCellBase.CheckPointForInputPartsName(pos, "part 1", "part 2", "ch_face", "weapon", "shield", "accessory", "bt_detail");
    }
    public override GameObject ThisGameObject { get { return gameObject; } }
    public override int ElementIndex { get; set; }
    /// <summary>
    /// Rebinds this pooled cell to row i by rerunning OnCreate with the parent remembered from an
    /// earlier OnCreate.
    /// </summary>
    public override void OnRecycle(int i) {
        ElementIndex = i;
        OnCreate((PrefabTableView) theParent, ElementIndex);
    }
    /// <summary>
    /// Decrements the reference counts for the remembered face and equipment bundles, clears those
    /// textures from the sprite, and resets the remembered paths.
    /// </summary>
    public void ReleaseAssetBundleEntries() {
        scene.DecrRefCountByABPath(currentFaceRelPath);
        scene.DecrRefCountByABPathes(currentEquipRelPath);
        StatusCellBase.SetNewTexture("ch_face", null);
        StatusFieldComponent.ClearEquipTexturesPart(StatusCellBase);
        currentFaceRelPath = string.Empty;
        currentEquipRelPath = null;
    }
    public override void OnCreate(PrefabTableView parent, int i) {
        theParent = parent as CharaSelectorRoot;
        // Without a scene from OnCreateWithSetData there are no documents to read, so only the
        // parent is recorded.
        if ( scene == null ) return;

        var doc = scene.GetLocalDocuments();
        var charEnt = doc.GetCharaDataByOrderedIndex(i);
        // An index with no character hides the row and releases its bundles; this is how rows past
        // the end of the character list are emptied.
        if ( charEnt == null ) {
            LocalMonoExt.SetGameObjectActive(this, false);
            ReleaseAssetBundleEntries();
            scene.EnsureRelease();
            return;
        }
        // Only the row holding the current character shows its cursor, and that row's index is
        // stored on the parent as initCursorIndex.
        if ( charEnt.CharaId != doc.CurrentChara.CharaId ) {
            Cursor.SetGameObjectActive(false);
        } else {
            theParent.initCursorIndex = i;
            Cursor.SetGameObjectActive(true);
        }
        
        LocalMonoExt.SetGameObjectActive(this, true);
        // Cursors is sized to the character count in CharaSelectorRoot.OnAwake, so i must be below
        // that count.
        theParent.Cursors[i] = Cursor;
        var cid = charEnt.CharaId;
        // The face part stays hidden until the load callback sets the new texture.
        StatusCellBase.SetForceInvisibleState("ch_face", true);
        // Requests the equipment bundles and the face icon bundle in one batch; the first callback
        // fills the row from the loaded assets, and the second callback is empty.
        scene.RequestAssetBundles(
            doc.GetEquipItemAssetBundlePathesById(charEnt).JoinToArray(CharaImages.GetCharaFaceIconAssetBundlePath(cid)),
            () => {
                // Max HP comes from the active status at the character's current level, and the
                // gauge compares current HP against it.
                var status = CharactorMaster.GetActiveStatus(doc, cid, doc.GetCurrentLevelById(cid));
                HPGaugeComponent.SetHPProc(HPGauge, doc.GetChara(cid).CurrentHP, status.TotalMaxHP);
                StatusFieldComponent.SetLevelPart(StatusCellBase, doc.GetCurrentLevelById(cid));
                var effs = doc.GetEquipItemAttrs(charEnt);
                var parts = doc.GetEquipItemAssetBundlePathesById(charEnt);
                // Stored so ReleaseAssetBundleEntries decrements exactly these bundles later.
                currentEquipRelPath = parts;
                var eTexs = currentEquipRelPath.Map(eee => scene.LoadDownloadedAssetAsTexture(eee));
                var icGrades = doc.GetItemIconGrades(charEnt);
                StatusFieldComponent.SetEquipTexturesPart(StatusCellBase, eTexs, ItemBaseMaterialForTexture, icGrades);
                if ( EffectLayer != null ) {
                    EffectLayer.SetAttrInfoForStatus(effs);
                }
                var cfacep = CharaImages.GetCharaFaceIconAssetBundlePath(cid);
                currentFaceRelPath = cfacep;
                var fTex = scene.LoadDownloadedAssetAsTexture(cfacep);
                // A face texture that fails to load deactivates the whole row instead of showing
                // it without a face.
                if ( fTex == null ) {
                    gameObject.SetActive(false);
                } else {
                    StatusCellBase.SetForceInvisibleState("ch_face", false);
                    StatusCellBase.SetNewTexture("ch_face", fTex);
                }
            },
            () => {
            }
        );
    }

    public override void OnCreateWithSetData(object src) {
        scene = src as HSDLocalScene;
    }

    /// <summary>
    /// The 200 height matches the row height CharaSelectorRoot uses for its scroll range and pooled
    /// cell count.
    /// </summary>
    public override float PrefabWidth {
        get { return 640.0f; }
    }
    public override float PrefabHeight {
        get { return 200.0f; }
    }
}
