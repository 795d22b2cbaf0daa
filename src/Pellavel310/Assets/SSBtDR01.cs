/*
 * Drives a touch button whose text area is set to one fixed surface. Touches on "MainTouch" are
 * forwarded to the assignable TouchProcess handler. Blink runs one blink at a time and calls back
 * when it ends. A static helper class selects one of twelve fixed areas for a sprite's "text"
 * part.
 */
using UnityEngine;
using System;


//-----------------------------------------------------
public class SSBtDR01 : LocalMono
{
	public SsSprite MainSprite;

	// ブリンク再生中か否か
	private bool isBlinking = false;

	public Action<TouchProcessEvent, int> TouchProcess = (tpe, n) => { };

	protected override void OnAwake()
	{
		base.OnAwake();

		// The lambda reads TouchProcess on every touch, so a handler assigned after Awake still
		// receives events.
		this.RegisterTouchProc("MainTouch", (tpe, n) =>
		{
			this.TouchProcess(tpe, n);
		});
	}

	protected override void OnStart()
	{
		base.OnStart();
		CommonButtonText01Functions.SetSurfaceDecite(MainSprite);
		isBlinking = false;
	}

	// 「出撃（出撃！？）」ブリンク
	public void Blink(Action onBlinked)
	{
		// A second call during a blink is ignored, and its callback never runs.
		if (isBlinking) { return; }
		isBlinking = true;
		LssProc.BlinkSprite(MainSprite, this, null, false, () =>
		{
			// onBlinked runs before the flag is cleared, so a Blink call made from inside
			// onBlinked is ignored.
			onBlinked();
			isBlinking = false;
		});
	}

}
/// <summary>
/// Each method points the sprite's "text" part at a different fixed area, so one sprite can show
/// any of the twelve button labels.
/// </summary>
public static class CommonButtonText01Functions
{
	public static void SetSurfaceEvent(SsSprite s) { s.SetPictAreaTemporary("text", 0, 0); }
	public static void SetSurfaceBuyItem(SsSprite s) { s.SetPictAreaTemporary("text", 112, 0); }
	public static void SetSurfaceBuyChara(SsSprite s) { s.SetPictAreaTemporary("text", 0, 32); }
	public static void SetSurfaceBuyExt(SsSprite s) { s.SetPictAreaTemporary("text", 112, 32); }
	public static void SetSurfaceInvite(SsSprite s) { s.SetPictAreaTemporary("text", 0, 64); }
	public static void SetSurfaceDecite(SsSprite s) { s.SetPictAreaTemporary("text", 112, 64); }
	public static void SetSurfaceCompo(SsSprite s) { s.SetPictAreaTemporary("text", 0, 96); }
	public static void SetSurfaceNext(SsSprite s) { s.SetPictAreaTemporary("text", 112, 96); }
	public static void SetSurfaceMain(SsSprite s) { s.SetPictAreaTemporary("text", 0, 128); }
	public static void SetSurfaceRetire(SsSprite s) { s.SetPictAreaTemporary("text", 112, 128); }
	public static void SetSurfaceSkip(SsSprite s) { s.SetPictAreaTemporary("text", 0, 160); }
	public static void SetSurfaceNanika(SsSprite s) { s.SetPictAreaTemporary("text", 112, 160); }
}
