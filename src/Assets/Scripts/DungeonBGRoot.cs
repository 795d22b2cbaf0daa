/*
 * Manages five repeating background layers and a next-floor marker. ChangeTexture puts one shared
 * material copy into every layer and the goal mark. RequestForNextFloorObject shows FNext 480
 * units right of the camera and attaches a watcher to F2ForNextFloor's recalculation callback.
 * That watcher calls OnNextFloorRequestFinished once the camera x reaches FNext.
 */
using UnityEngine;
using System;

public class DungeonBGRoot : LocalMono {

	public LocalRepeatRectanglePolygons F1;
	public LocalRepeatRectanglePolygons F2;
	public LocalRepeatRectanglePolygons F3;
	public LocalRepeatRectanglePolygons F4;
	public LocalRepeatRectanglePolygons F5;

	public GameObject FNext;
	public LocalFollowCamera F2ForNextFloor;

	public SsSprite GoalNextMark;
	public Action OnNextFloorRequestFinished = delegate {};
	private Material tmp;
	public override void SetDirtyFlag ()
	{
		base.SetDirtyFlag ();
		F1.SetDirtyFlag ();
		F2.SetDirtyFlag ();
		F3.SetDirtyFlag ();
		F4.SetDirtyFlag ();
		F5.SetDirtyFlag ();

	}

	protected override void OnStart() {
		base.OnStart ();
		FNext.SetActive(false);
	}

	public void ChangeTexture(Texture tex)
	{

		// The material is copied from F1's material only on the first call. Later calls change
		// just its texture, so all layers and the goal mark stay in sync.
		if (tmp == null) {
			tmp = new Material (F1.TextureMaterial);
		}

		tmp.mainTexture = tex;
		F1.TextureMaterial = tmp;
		F2.TextureMaterial = tmp;
		F3.TextureMaterial = tmp;
		F4.TextureMaterial = tmp;
		F5.TextureMaterial = tmp;

		GoalNextMark.ChangeAllMaterial (tmp);


		SetDirtyFlag ();

	}

	public void RequestForNextFloorObject()
	{

        FNext.gameObject.SetActive(true);


		Vector2 v = (Vector2)Camera.main.transform.position;

		FNext.SetPositionX ( v.x + 480.0f );

		LocalWatcher lw = new LocalWatcher();
		lw.Parent = this;
		lw.OnCellMoveFinished = OnNextFloorRequestFinished;
		// This assignment replaces any earlier handler on F2ForNextFloor, so only the latest
		// request is watched.
		F2ForNextFloor.OnPositionRecalculated = lw.OnRec;

	}

    



    class LocalWatcher
    {
        public DungeonBGRoot Parent;
        public Action OnCellMoveFinished = delegate { };

        /// <summary>
        /// Fires the callback at most once: after running it is set to null, and later
        /// recalculations only set null again. The watcher stays attached and keeps being called.
        /// </summary>
        public void OnRec()
        {
            float cam_x = Camera.main.transform.position.x;
            float node_x = Parent.FNext.transform.position.x;

            if (cam_x >= node_x)
            {
                if (OnCellMoveFinished != null)
                {
                    OnCellMoveFinished();
                    OnCellMoveFinished = null;
                }
                else
                {
                    OnCellMoveFinished = null;
                }
            }
        }




    }
}
