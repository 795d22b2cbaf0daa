/*
 * Builds tutorial progress keys by appending a level number to a fixed prefix, records and checks
 * those keys in the game session store, and spawns or reuses a touch-guide sprite placed relative
 * to a target.
 */
using UnityEngine;

/// <summary>
/// Tutorial session.
/// </summary>
public static class TutorialSession {
    public const string TutorialGouseiFlagKey = "TutorialGousei";
	public const string TutorialResultFlagKey = "TutorialResult";
	public const string TutorialMedalFlagKey = "TutorialMedal";
    public const string TutorialDungeonCategoryFlag = "TutorialDungeonCategory";

    /// <summary>
    /// Gets the tutorial gousei session key.
    /// </summary>
    /// <returns>gousei session key.</returns>
    /// <param name="level">Level.</param>
    public static string GetTutorialGouseiSessionKey(int level) {
        // Level 3 gives TutorialGousei3; a negative level keeps its minus sign, as in
        // TutorialGousei-3.
        return string.Format( "{0}{1:D}", TutorialGouseiFlagKey, level);
    }

    /// <summary>
    /// Gets the tutorial medal session key.
    /// </summary>
    /// <returns>The tutorial medal session key.</returns>
    /// <param name="level">Level.</param>
    public static string GetTutorialMedalSessionKey(int level) {
        return string.Format("{0}{1:D}", TutorialMedalFlagKey, level);
    }

    public static string GetTutorialDungeonCategorySessionKey(int level) {
        return string.Format("{0}{1:D}", TutorialDungeonCategoryFlag, level);
    }

    /// <summary>
    /// Records that the medal tutorial reached step next; the Check methods compare such keys.
    /// </summary>
    public static void SetTutorialMedalProgress(int next) {
        HSDLocalScene.SetGameSessionStore( GetTutorialMedalSessionKey(next)  );
    }

    public static void SetTutorialDungeonCategory(int next) {
        HSDLocalScene.SetGameSessionStore(GetTutorialDungeonCategorySessionKey(next));
    }

    public static void SetTutorialGouseiProgress(int next) {
        HSDLocalScene.SetGameSessionStore( GetTutorialGouseiSessionKey(next)  );
    }

    /// <summary>
    /// True only when step from has been recorded and step to has not.
    /// </summary>
    public static bool CheckTutorialMedalProgress(int from, int to) {
        return HSDLocalScene.CheckGameSessionStore(GetTutorialMedalSessionKey(from)) && !HSDLocalScene.CheckGameSessionStore(GetTutorialMedalSessionKey(to));
    }

    public static bool CheckTutorialDungeonCategoryProgress(int from, int to) {
        return HSDLocalScene.CheckGameSessionStore(GetTutorialDungeonCategorySessionKey(from)) && !HSDLocalScene.CheckGameSessionStore(GetTutorialDungeonCategorySessionKey(to));
    }

    /// <summary>
    /// Reuses guide when one is given; otherwise it loads the prefab and starts it playing. The
    /// sprite is parented to target with local offset (0, 0, -10) and then detached, so it keeps a
    /// world position derived from target before centor sets its 2D position.
    /// </summary>
    public static SsSprite CreateTutorialGuide(SsSprite guide, Transform target, Vector2 centor) {
        SsSprite instance;
        if (guide != null) {
            instance = guide;
        } else {
            var obj = Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide")) as GameObject;
            instance = obj.GetComponent<SsSprite>();
            instance.Play();
        }
        instance.gameObject.SetLocalPosition(0f, 0f, -10f);

        instance.transform.SetParent(target, false);
        instance.transform.parent = null;

        instance.gameObject.Set2DPosition(centor);

        return instance;
    }
}
