/*
 * Forwards each "MainTouch" event on a polygon, together with its part number, to a
 * DungeonSelectScene; the UI root only holds the stage-part text mesh.
 */
using UnityEngine;


public class DungeonPartButton : LocalSinglePolygon {
	public DungeonSelectScene TouchEventTo;
	public int PartNo;
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		
		RegisterTouchProc("MainTouch", 
                          (TouchProcessEvent a, int b) => {
			TouchEventTo.OnPartButtonTouched(gameObject, a, b, PartNo);
		});
	}
}

public class DungeonSelectMainUIRoot : LocalMono {
	public TextMesh TextStagePartName;
}
