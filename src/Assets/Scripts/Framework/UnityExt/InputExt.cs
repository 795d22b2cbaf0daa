/*
 * Touch helpers that queue touch callbacks, map Unity touch phases to TouchProcessEvent values,
 * and check the first touch for a press or release on each call. Each MouseProcess method reads
 * only touch index 0. It turns that touch's screen position into a world point with the given
 * camera and hands the point to the caller's delegate. With no touch, or a phase that does not
 * match, the delegate is not called and a fallback (false, -1 or null) is returned. Nothing is
 * kept between calls, so these methods must be polled on the frame the phase occurs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TouchCallbackQueue : Queue <TouchCallbackEntry> {

    /// <summary>
    /// Each entry carries only one of the two delegate kinds and the other field stays null, so
    /// whoever dequeues an entry must check which one is set.
    /// </summary>
    public void EnqueueSimpleAction(Action <TouchProcessEvent, int> act) {
        TouchCallbackEntry ent = new TouchCallbackEntry();
        ent.simpleAction = act;

        this.Enqueue(ent);
    }

    public void EnqueuePositionAction(Action <TouchProcessEvent, int, Vector2> act) {
        TouchCallbackEntry ent = new TouchCallbackEntry();
        ent.positionAction = act;

        this.Enqueue(ent);
    }
}

public class TouchCallbackEntry {
    public Action <TouchProcessEvent, int> simpleAction;
    public Action <TouchProcessEvent, int, Vector2> positionAction;
}

public static class TouchProcessEventExt {
    public static TouchProcessEvent ToTouchProcessEvent(this TouchPhase tp) {

        switch (tp) {
        case TouchPhase.Began:
            return TouchProcessEvent.Down;
        case TouchPhase.Moved:
        // Stationary counts as Press along with Moved, so a held finger keeps reporting Press
        // whether or not it moves.
        case TouchPhase.Stationary:
            return TouchProcessEvent.Press;
        case TouchPhase.Ended:
        // Canceled is reported as Up, so a touch interrupted by the system still ends the press.
        case TouchPhase.Canceled:
            return TouchProcessEvent.Up;
        default:
            return TouchProcessEvent.None;
        }
    }
}

public static class InputExt {

    public static bool MouseProcessIfDown(this Camera c, Func <Vector3, bool> callWhenDown) {

        if (Input.touchCount == 0) {
            return false;
        }

        Touch t = Input.GetTouch(0);

        bool down = t.phase == TouchPhase.Began;

        if (down) {
            // Touch.position is a Vector2, so the point passed to ScreenToWorldPoint has z = 0.
            return callWhenDown(c.ScreenToWorldPoint(t.position));
		}

		return false;
	}

	public static bool MouseProcessIfUp(Camera c, Func <Vector3, bool> callWhenUp) {

		if (Input.touchCount == 0) {
			return false;
		}

        Touch t = Input.GetTouch(0);

        bool up = t.phase == TouchPhase.Ended;

        if (up) {

            return callWhenUp(c.ScreenToWorldPoint(t.position));
		}

		return false;
	}

	public static int MouseProcessIfDownMulti(Camera c, Func <Vector3, int> callWhenDown) {

		if (Input.touchCount == 0) {
			// -1 is the result for no touch or no new press.
			return -1;
		}

        Touch t = Input.GetTouch(0);

        bool down = t.phase == TouchPhase.Began;

        if (down) {

            return callWhenDown(c.ScreenToWorldPoint(t.position));
		}

		return -1;
	}

	public static string MouseProcessIfDownMultiKey(Camera c, Func <Vector3, string> callWhenDown) {

		if (Input.touchCount == 0) {
			return null;
		}

        Touch t = Input.GetTouch(0);

        bool down = t.phase == TouchPhase.Began;

        if (down) {
            return callWhenDown(c.ScreenToWorldPoint(t.position));
		}

		return null;
	}

    public static void MouseProcessIfDownMultiKeyCallBack(Camera c, Action <Vector3> callWhenDown) {

        if (Input.touchCount == 0) {
            return;
        }

        Touch t = Input.GetTouch(0);

        bool down = t.phase == TouchPhase.Began;

        if (down) {
            callWhenDown(c.ScreenToWorldPoint(t.position));
        }

        return;
    }

    public static string MouseProcessIfUpMultiKey(Camera c, Func <Vector3, string> callWhenUp) {
		if (Input.touchCount == 0) {
			return null;
		}
        Touch t = Input.GetTouch(0);
        bool up = t.phase == TouchPhase.Ended;

        if (up) {
            return callWhenUp(c.ScreenToWorldPoint(t.position));
		}
		return null;
	}

    public static void MouseProcessIfUpMultiKeyCallback(Camera c, Action <Vector3> callWhenUp) {

        if (Input.touchCount == 0) {
            return;
        }

        Touch t = Input.GetTouch(0);

        bool up = t.phase == TouchPhase.Ended;

        if (up) {
            callWhenUp(c.ScreenToWorldPoint(t.position));
        }
    }

	public static bool MouseProcessIfDownChain(Camera c, params Func <Vector3, bool>[] callWhenDown) {

		if (Input.touchCount == 0) {
			return false;
		}

        Touch t = Input.GetTouch(0);
        bool down = t.phase == TouchPhase.Began;
        if (down) {

            // Handlers run in array order, and the first one returning true stops the chain, so
            // later handlers are not called; an empty array gives false.
            foreach (Func <Vector3, bool> d in callWhenDown) {

                bool used = d(c.ScreenToWorldPoint(t.position));

                if (used) {
                    return true;
                }
            }
        }

        return false;
    }

	public static bool InputAnyFirstDown() {

		if (Input.touchCount == 0) {
			return false;
		}

		if (Input.GetTouch(0).phase == TouchPhase.Began) {
			return true;
		}

		return false;
	}

    public static bool IfBackKeyProcess() {
        // True only on the frame Escape goes down, not while it is held.
        return Input.GetKeyDown(KeyCode.Escape);
    }
}
