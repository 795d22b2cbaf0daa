/*
 * Places UI anchor transforms at the edges and corners of the UI camera's view, plus one bottom
 * anchor raised above an ad band. OnStart copies the main camera's orthographic size to the UI
 * camera and uses a fixed half-width of 320 with that size as the half-height.
 * ImportObjectFromGameCamera reparents an object under UIRoot, keeping its x and y offset from the
 * main camera and putting it on the UI layer.
 */
using UnityEngine;

public class LocalAnchorPoints : LocalMono {
	public Transform UITop;
	public Transform UIBottom;
    public Transform UIBottomOnAd;
	public Transform UILeft;
	public Transform UIRight;
	public Transform UILeftTop;
	public Transform UIRightTop;
	public Transform UILeftBottom;
	public Transform UIRightBottom;

    public Transform UIRoot;

    public Camera UICamera;
   
    protected override void OnStart() {
        base.OnStart();

        if (UICamera == null) return;

        UICamera.orthographicSize =  Camera.main.orthographicSize;
		Vector2 camSize = new Vector2(320, UICamera.orthographicSize);

        UIRoot.SetLocalPosition2D(0, 0);
		UIRight.SetLocalPosition2D(camSize.x, 0);
		UILeft.SetLocalPosition2D(-camSize.x, 0);
		UITop.SetLocalPosition2D(0, camSize.y);
		UIBottom.SetLocalPosition2D(0, -camSize.y);

		var offsetOnAnd = BottomOffsetOnAd(UICamera)*2;
        print("of: " + offsetOnAnd);
        UIBottomOnAd.SetLocalPosition2D(0, -camSize.y + offsetOnAnd);

		UILeftTop.SetLocalPosition2D(-camSize.x, camSize.y);
		UILeftBottom.SetLocalPosition2D(-camSize.x, -camSize.y);
		UIRightTop.SetLocalPosition2D(camSize.x, camSize.y);
		UIRightBottom.SetLocalPosition2D(camSize.x, -camSize.y);
    }

    public void ImportObjectFromGameCamera(GameObject go, float z) {
        var goDist = go.transform.position - Camera.main.transform.position;
        go.transform.parent = UIRoot;
        goDist.z = z;
        go.transform.localPosition = goDist;
        go.layer = (int)GameLayers.UI;
    }

    /// <summary>
    /// Returns the ad band height from the camera's orthographic size: 62 at 480 or above,
    /// otherwise 200*size/960/2. For example, size 400 gives about 41.67, and OnStart doubles it
    /// before use.
    /// </summary>
    public static float BottomOffsetOnAd(Camera c) {
        var oh = c.orthographicSize;
        if (oh > 480) {
            return 62;
        }
        else if (oh < 480) {
            var ofhr = 200 * oh / 960;
            return ofhr / 2;
        }
        else {
            return 62;
        }
    }
}
