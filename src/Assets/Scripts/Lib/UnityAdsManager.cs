/*
 * Keeps one persistent ads object across scene loads, initializes the ads service once, and offers
 * a readiness check and ad display with optional result callbacks.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsManager : MonoBehaviour {

    private const string gameId = "YOUR_UNITY_ADS_GAME_ID";

    public static UnityAdsManager ThisInstance = null;

    bool cancel = false;

    /// <summary>
    /// A second instance only marks itself here and destroys its GameObject in Start, leaving the
    /// first registered instance in ThisInstance.
    /// </summary>
    void Awake() {
        if (ThisInstance != null) {
            cancel = true;
            return;
        }

        cancel = false;
        ThisInstance = this;
        GameObject.DontDestroyOnLoad(this);
    }

    void Start() {
        if(cancel) {
            GameObject.Destroy(this.gameObject);
            return;
        }
        Advertisement.Initialize(gameId, true);
    }

    public static bool CanPlayMovie(HSDLocalDocuments doc) {
        if (!Advertisement.IsReady()) {
            return false;
        }

        // Needs both a ready ad and a positive MovieAdCount.
        if (0 >= doc.MovieAdCount) {
            return false;
        }

        return true;
    }

    public void ShowAd() {
        if (Advertisement.IsReady()) {
            Advertisement.Show();
        }
    }
    /// <summary>
    /// callback is called only when an ad is ready and shown.
    /// </summary>
    public void ShowAdOnRecover(System.Action<ShowResult> callback) {
        if (Advertisement.IsReady()) {
            ShowOptions options = new ShowOptions();
            options.resultCallback = callback;
            Advertisement.Show("rewardedVideo", options);
        }
    }

    /// <summary>
    /// Reports Finished to callback at once, without showing anything.
    /// </summary>
    public void ShowAd(System.Action<ShowResult> callback) {
        callback(ShowResult.Finished);
    }
}
