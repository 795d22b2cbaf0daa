/*
 * Lays copies of RepeatObject along a line, spaced RepeatUnit apart, and scrolls them by
 * RepeatSpeed on each player update. SetLine centers and rotates this object so that its local y
 * axis runs from begin to end. OnDraw then resizes the copy array to fit RepeatLength and places
 * each copy on local y, hiding any copy whose offset passes the length. Changes call SetDirtyFlag
 * rather than drawing directly.
 */
using System;
using System.Linq;
using UnityEngine;

public class LocalRepeatObjects : LocalMono {

	public GameObject RepeatObject;
	public float RepeatLength;
	public float RepeatUnit;
	public float RepeatSpeed;
	float repeatAnimationOffset;

	LocalMono[] animationObjects;

	public void Erase()
	{
		// A zero length leaves one copy after the next draw, and that copy is hidden whenever the
		// scroll offset is above zero.
		RepeatLength = 0;
		SetDirtyFlag ();
	}

	public void SetLine(Vector3 begin, Vector3 end)
	{
		var half = (begin + end) / 2.0f;
		half.z = transform.localPosition.z;
		gameObject.transform.localPosition = half;

		// Vector2.Distance ignores z, so only the planar length counts.
		RepeatLength = Vector2.Distance (begin, end);

		var diff = end - begin; // from begin to end
		// Atan2(x, y) is measured from +y, so rotating by its negative about z turns local +y
		// toward end; a diff of (1,0) gives 90, which becomes a -90 rotation onto +x.
		var th = Mathf.Atan2 (diff.x, diff.y) * Mathf.Rad2Deg;
		transform.localRotation = Quaternion.identity;
		transform.Rotate (0, 0, -th);

		SetDirtyFlag ();
	}

	void recreateObjects()
	{
		// The count is one more than the number of whole units, so length 10 with unit 3 gives 4
		// copies.
		int i = (int) (RepeatLength / RepeatUnit) + 1;

		if (animationObjects != null && animationObjects.Length == i)
			return;

		if (animationObjects == null) {
			animationObjects = new LocalMono[i];
			for (var c = 0; c < i; ++c) {
				animationObjects [c] = RepeatObject.InstantiateGameObject ().GetComponent<LocalMono> ();
				animationObjects [c].transform.parent = transform;
			}
		} else if (animationObjects.Length > i) {
			for (var c = i; c < animationObjects.Length; ++c) {
				animationObjects [c].DestroyOnLateUpdate ();
			}

			var backLists = new LocalMono[i];
			Array.Copy (animationObjects, backLists, i);
			animationObjects = backLists;
		} else if (animationObjects.Length < i) {
			var backLists = new LocalMono[i];
			Array.Copy (animationObjects, backLists, animationObjects.Length);
			for (var c = animationObjects.Length; c < i; ++c) {
				backLists [c] = RepeatObject.InstantiateGameObject ().GetComponent<LocalMono> ();
				backLists [c].transform.parent = transform;
			}
			animationObjects = backLists;
		}
	}

	protected override void OnPlayerUpdate ()
	{
		base.OnPlayerUpdate ();
		repeatAnimationOffset += RepeatSpeed;
		// The offset wraps modulo RepeatUnit so the scrolling loops; with unit 3, an offset of 3.5
		// becomes 0.5.
		if (repeatAnimationOffset > RepeatUnit) {
			repeatAnimationOffset = repeatAnimationOffset % RepeatUnit;
		}
		SetDirtyFlag ();
	}

	protected override void OnDraw()
    {
        base.OnDraw();
		recreateObjects ();
		for (var i = 0; i < animationObjects.Length; ++i) {
			var offset = RepeatUnit * i + repeatAnimationOffset;
			// A copy pushed past the end by the scroll offset is hidden rather than destroyed.
			if (offset > RepeatLength) {
				animationObjects [i].gameObject.SetActive (false);
			} else {
				animationObjects [i].gameObject.SetActive (true);
				// object set
				animationObjects [i].SetLocalPosition (0, offset - RepeatLength / 2.0f);
				animationObjects [i].transform.localRotation = Quaternion.identity;
			}
		}
    }
}
