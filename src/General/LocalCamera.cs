/*
 * Sets up an orthographic camera for a fixed design size, by default 640 by 960 with a unit size
 * of 480. On awake it either scales the orthographic size so the design area fits the screen, or
 * keeps the size fixed and letterboxes the viewport to a 2:3 rectangle. It also places UI anchors,
 * and the scene and footer roots, relative to the main camera's half extents.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class LocalCamera : LocalMono {
	public bool UseViewportCut;
	public float ScreenUnitSize;
	public float AssumedScreenWidth;
	public float AssumedScreenHeight;
	/// <summary>
	/// The half-width comes from the assumed width, not the screen, while the half-height is the
	/// main camera's orthographic size.
	/// </summary>
	public Vector2 CameraSize {
		get {
			var caOSize = Camera.main.orthographicSize;
			var cWidth = AssumedScreenWidth / 2;
			return new Vector2(cWidth, caOSize);
		}
	}

	public void SetAnchorPoints(LocalAnchorPoints lap) {
		var ofs = CameraSize;
		lap.UIRoot.transform.localPosition = new Vector3(0, 0, 0);
		lap.UIRight.transform.localPosition = new Vector3(ofs.x, 0, 0);
		lap.UILeft.transform.localPosition = new Vector3(-ofs.x, 0, 0);
		lap.UITop.transform.localPosition = new Vector3(0, ofs.y, 0);
		lap.UIBottom.transform.localPosition = new Vector3(0, -ofs.y, 0);
		lap.UILeftTop.transform.localPosition = new Vector3(-ofs.x, ofs.y, 0);
		lap.UILeftBottom.transform.localPosition = new Vector3(-ofs.x, -ofs.y, 0);
		lap.UIRightTop.transform.localPosition = new Vector3(ofs.x, ofs.y, 0);
		lap.UIRightBottom.transform.localPosition = new Vector3(ofs.x, -ofs.y, 0);
	}

	public void SetGamePosition(GameObject sceneRoot, GameObject footerRoot, int footerSize) {
		var ofs = CameraSize;
		// The footer sits at the bottom edge raised by twice the ad band height, and the scene
		// root is placed so a design-height area rests on the bottom edge.
		footerRoot.transform.position = new Vector3(0, -ofs.y + LocalAnchorPoints.BottomOffsetOnAd(GetComponent<Camera>()) * 2, 0);
		sceneRoot.transform.position = new Vector3(0, -ofs.y + AssumedScreenHeight/2);
	}

	protected override void OnReset() {
		base.OnReset();
		this.ScreenUnitSize = 480;
		this.AssumedScreenWidth = 640;
		this.AssumedScreenHeight = 960;
	}

	protected override void OnAwake() {
		base.OnAwake();
		
		if(!UseViewportCut)
			SetCamera2D(GetComponent<Camera>(), transform.localPosition, ScreenUnitSize, this.AssumedScreenHeight/this.AssumedScreenWidth);
		else
			SetCameraAndView2D(GetComponent<Camera>(), ScreenUnitSize);
	}

	protected override void OnStart() {
		base.OnStart();
	}

	/// <summary>
	/// 화면 비율을 조정해 지정된 screenUnitSize 안에 Scene 을 표시해줌.
	/// 카메라의 원점은 대화상자의 정가운데에 두며 카메라의 위치는 이 함수에 의해 변경됨.
	/// </summary>
	/// <param name="size">스크린 크기에 영향을 미치는 수치. 1.5:1 비율의 창은 카메라의 size의 크기가 size 가 되도록 함</param>
	public static void SetCamera2D(Camera c, float size) {
		SetCamera2D(c, Vector3.zero, size);
	}

	public static void SetCamera2D(Camera c, Vector3 cameraPos, float screenUnitSize) {
		SetCamera2D(c, cameraPos, screenUnitSize, 1.5f);
	}
    /// <summary>
    /// Screens with a height/width ratio below assumedRatio get screenUnitSize*2h/(3w); taller ones
    /// get screenUnitSize*(h/w)/assumedRatio. For example, with 480 and 1.5, a 1080x1920 screen
    /// (ratio 1.78) gives about 569.
    /// </summary>
    public static void SetCamera2D(Camera c, Vector3 cameraPos, float screenUnitSize, float assumedRatio) {
        if (c == null) return;
		c.orthographic = true;

		// A negative near plane keeps objects on both sides of the camera's z inside the view.
		c.nearClipPlane = -1000f;
		c.farClipPlane = 1000f;

		c.transform.position = cameraPos;

		c.renderingPath = RenderingPath.VertexLit;

		float screenRatio = ((float)Screen.height) / ((float)Screen.width);

        if (screenRatio < assumedRatio) {
			float orthographicSizeRequired = ((float)(Screen.height*2) / (float)(3*Screen.width))*(float)screenUnitSize;
            c.orthographicSize = orthographicSizeRequired;
		}
        else {
            c.orthographicSize = screenUnitSize * ((float)Screen.height) / ((float)Screen.width) / (float)assumedRatio;
        }
	}

	/// <summary>
	/// 1.5:1 비율의 뷰포트를 만들고, 카메라의 원점은 창의 가운데에 두며 카메라의 위치는 이 함수에 의해 변경됨.
	/// </summary>
	/// <param name="screenUnitSize">스크린 크기에 영향을 미치는 수치. 카메라의 size가 이 값으로 설정됨</param>
	public static void SetCameraAndView2D(Camera c, float screenUnitSize) {
		if (c == null) return;
		c.orthographic = true;

		c.nearClipPlane = -1000f;
		c.farClipPlane = 1000f;

		c.transform.position = Vector3.zero;

		c.renderingPath = RenderingPath.VertexLit;

		float screenRatio = ((float)Screen.height) / ((float)Screen.width);
		// Screens wider than 2:3 get bars left and right, and taller screens get bars top and
		// bottom. For example, 768x1024 has ratio 1.33, so the viewport is 2*1024/(3*768), about
		// 0.89 of the width, with about 0.056 on each side.
		if (screenRatio < 1.5f) {
			float screenWidth = ((float)(2*Screen.height)) / ((float)(3*Screen.width));
			c.rect = new Rect(((1f-screenWidth)/2), 0, screenWidth, 1);
			c.orthographicSize = screenUnitSize;
		}
		else {
			float screenHeight = ((float)(3*Screen.width)) / ((float)(2*Screen.height));
			c.rect = new Rect(0, ((1f-screenHeight)/2), 1, screenHeight);
			c.orthographicSize = screenUnitSize;
		}
	}
}
