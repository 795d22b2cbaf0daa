/*
 * Extension helpers that clone assets as GameObjects, run a setup action on a component, and move
 * transforms. The generic clone helper passes the clone to ApplyComponent, so the action runs only
 * when the clone already carries a T. The position setters return without doing anything for a
 * null GameObject.
 */
using UnityEngine;
using System;


public static class GameObjectExt {

    public static GameObject InstantiateGameObject(this UnityEngine.Object source) {
        // The as cast gives null when the clone is not a GameObject, for example when source is a
        // component or another kind of asset.
        return UnityEngine.Object.Instantiate(source) as GameObject;
    }

    public static T InstantiateGameObject <T>(UnityEngine.Object source, Action<T> act)where T:LocalMono {
        GameObject g = InstantiateGameObject(source);

        return g.ApplyComponent<T>(act);
    }

    /// <summary>
    /// Reuses an existing T and adds one only when GetComponent finds none, so repeated calls do
    /// not add a second T.
    /// </summary>
    public static T AddAndApplyComponent <T>(this GameObject g, Action<T> act)where T:Component {
		T comp = g.GetComponent<T> ();

		if (comp == null) {
			comp = g.AddComponent<T>();
		}

		act(comp);

		return comp;
	}

	public static T ApplyComponent <T>(this GameObject g, Action<T> act)where T:Component {
		T comp = g.GetComponent<T> ();

		if (comp == null) {

			// A missing component is not added here: act is skipped and null is returned.
			return null;
		}

		act(comp);

		return comp;
	}

    public static T ApplyLocalComponent <T>(this GameObject g, Action<T> act)where T:LocalMono {
        T comp = g.GetComponent<T> ();

        if (comp == null) {

            return null;
        }

        act(comp);

        return comp;
    }

    public static void SetPositionX(this GameObject g, float x) {
        if (g == null) {
            return;
        }
        Vector3 vec = g.transform.position;
        vec.x = x;
        g.transform.position = vec;
    }

    public static void Set2DPosition(this GameObject g, Vector2 pos) {
        if (g == null) {
            return;
        }
        Vector3 vec = g.transform.position;
        vec.x = pos.x;
        vec.y = pos.y;
        g.transform.position = vec;
    }

    public static void SetLocalPosition(this GameObject g, float x, float y, float z) {
        if (g == null) {
            return;
        }
        g.transform.localPosition = new Vector3(x, y, z);
    }
}
