using UnityEngine;

public static class LocalMonoExt {

    /// <summary>
    /// does nothing when destroyed.
    /// </summary>
    public static void SetGameObjectActive(this LocalMono lm, bool active) {
        if (lm == null) {
            return;
        }
        lm.gameObject.SetActive(active);
    }

    /// <summary>
    /// make disable at the middle of Start.
    /// </summary>
    public static void SetGameObjectInactiveAtLeaveOnStart(this LocalMono lm) {
        if (lm == null) {
            return;
        }

        if (lm.IsStarted) {
            lm.gameObject.SetActive(false);
        } else {
            // Assignment replaces any callback already held in OnAfterStart. Deactivation waits
            // until Start has finished.
            lm.OnAfterStart = () => lm.gameObject.SetActive(false);
        }
    }
}
