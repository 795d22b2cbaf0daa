/*
 * Scene-level base that routes input to LocalMono components. It forwards pooled instantiation to
 * the required pool component and saves the first touch for tap checks. It hit-tests touches with
 * 3D raycasts or with 2D point overlaps, then calls TouchProcessProc with Down, Press or Up. The
 * ordered 2D variants sort hits by z for each camera and stop at the first handler that returns
 * true. It also offers registered touch callbacks, quitting on Escape, and scene loading.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(LocalUnityGameObjectPool))]
public class LocalScene : LocalMono {

	public LocalUnityGameObjectPool ObjectPool; 

	/// <summary>
	/// For every touch, each callback receives the finger id, the mapped event and the touch's
	/// world point from the main camera whenever TouchEventProcess runs.
	/// </summary>
	List<System.Action<int, TouchProcessEvent, Vector2>> touchEventCallbacks = 
		new List<System.Action<int, TouchProcessEvent, Vector2>>();

	protected override void OnReset ()
	{
		base.OnReset ();
		// Takes the pool from the component that the class attribute requires.
		ObjectPool = GetComponent<LocalUnityGameObjectPool>();
	}

	public T InstantiatePooledGameObject<T>(int idx, System.Action<T> act) 
		where T : LocalMonoPooled
	{
		return ObjectPool.InstantiatePooledGameObject<T>(idx, act);
	}

	static Vector2 touchPoint;

    public static void MemoryTouchPointForTap()
    {
		// Reads the first touch without checking the count, so it must be called only while a
		// touch exists.
		touchPoint = Input.touches[0].position;
    }

    public static bool Tapped()
    {
        return Tapped(4.0f);
    }

    public static bool Tapped(float d)
    {
		// True when the first touch is within d pixels of the saved point; the default of 4
		// accepts a drift of 3 pixels.
		return Vector2.Distance (touchPoint, Input.touches [0].position) <= d;
    }

    protected Vector3 GetMainTouchWorldPoint()
    {
        return Camera.main.ScreenToWorldPoint(Input.touches[0].position);
    }

    protected bool MainTouchedDown()
    {
        if (Input.touchCount < 1)
            return false;
        return Input.touches[0].phase == TouchPhase.Began;
    }

    protected bool MainTouched()
    {
        if (Input.touchCount < 1)
            return false;
        // Moved and Stationary both count as held, so a finger that does not move still reports
        // true.
        return Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary;
    }

    protected bool MainTouchedUp()
    {
        if (Input.touchCount < 1)
            return false;
        return Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled;
    }

	public void RegisterTouchEventCallback(System.Action<int, TouchProcessEvent, Vector2> callback)
	{
		touchEventCallbacks.Add (callback);
	}

	protected void TouchEventProcess()
	{
		foreach (var t in Input.touches) {
			foreach (var callback in touchEventCallbacks) {
				callback (t.fingerId, t.phase.ToTouchProcessEvent (), Camera.main.ScreenToWorldPoint (t.position));
			}
		}
	}

	private Queue<LocalMono> calcHitData2D()
	{
		return calcHitData2D (Input.mousePosition);
	}
	
	/// <summary>
	/// Every LocalMono on each collider under the point is queued in the order Physics2D returns
	/// them, without sorting.
	/// </summary>
	private Queue<LocalMono> calcHitData2D(Vector3 pos)
	{
		var res = new Queue<LocalMono>();
		var cols = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(pos));

		if (cols != null)
			foreach (var hit in cols)
		{
			var ms = hit.transform.GetComponents<LocalMono>();
			if (ms == null) continue;

			foreach (var m in ms)
				res.Enqueue(m);
		}

		return res;
	}

	static Queue<LocalMono> getHitObjects2DOrdered(Camera cam, Vector2 worldPoint)
	{
		var res = new Queue<LocalMono>();

		var pos = worldPoint;
		// Layer mask -1 includes all layers, and the depth range covers the z values from the
		// camera's near plane to its far plane.
		var cols = Physics2D.OverlapPointAll(pos, -1, cam.transform.position.z + cam.nearClipPlane, cam.transform.position.z + cam.farClipPlane);

		// The sort is ascending by z, so a collider at z 1 comes before one at z 5.
		Array.Sort (cols, (a,b) => { var ta = a.transform.position; return Math.Sign(ta.z - b.transform.position.z);});

		if (cols != null)
			foreach (var hit in cols)
			{
				var ms = hit.transform.GetComponents<LocalMono>();
				if (ms == null) continue;
				
				foreach (var m in ms)
					res.Enqueue(m);
			}
		
		return res;
	}

	static Queue<LocalMono> calcHitData2DOrdered(Camera c)
	{
		// Uses the mouse position, which Unity also reports for the first touch.
		return calcHitData2DOrdered (c, Input.mousePosition);
	}

	static Queue<LocalMono> calcHitData2DOrdered(Camera cam, Vector3 screenPoint)
	{
		var res = new Queue<LocalMono>();

		// Converts screen to world here, whereas getHitObjects2DOrdered expects a point that is
		// already in world space.
		var pos = cam.ScreenToWorldPoint(screenPoint);
		var cols = Physics2D.OverlapPointAll(pos, -1, cam.transform.position.z + cam.nearClipPlane, cam.transform.position.z + cam.farClipPlane);
		
		Array.Sort (cols, (a,b) => { var ta = a.transform.position; return Math.Sign(ta.z - b.transform.position.z);});
		
		if (cols != null)
			foreach (var hit in cols)
			{
				var ms = hit.transform.GetComponents<LocalMono>();
				if (ms == null) continue;
				
				foreach (var m in ms)
					res.Enqueue(m);
			}
		
		return res;
	}

	private Queue<LocalMono> calcHitData()
	{
		return calcHitData (Input.mousePosition);
	}

	private Queue<LocalMono> calcHitData(Vector3 pos)
	{
		var res = new Queue<LocalMono>();
		// RaycastAll does not guarantee order by distance, so components arrive in the order the
		// physics query gives them.
		RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(pos));
		
		if (hits == null)
			hits = new RaycastHit[] { };
		
		foreach (var hit in hits)
		{
			var ms = hit.transform.GetComponents<LocalMono>();
			if (ms == null) continue;
			
			foreach (var m in ms)
				res.Enqueue(m);
		}

		return res;
	}
			
	/// <summary>
	/// Each touch is hit-tested on its own, and every component hit gets the event together with
	/// the loop index i rather than the fingerId.
	/// </summary>
	protected void TouchProcess(string target)
	{
		Queue<LocalMono> mono = null;
		if (Input.touchCount == 0)
			return;

		for (int i = 0; i < Input.touchCount; ++i)
		{
			var t = Input.touches[i];
			// mono is reset for each touch, so the ?? below always computes a fresh hit list.
			mono = null;
			switch (t.phase)
			{
				case TouchPhase.Began:
				{
					mono = mono ?? calcHitData(t.position);
					foreach (var m in mono)
						m.TouchProcessProc(target, TouchProcessEvent.Down, i);
					break;
				}
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
				{
					mono = mono ?? calcHitData(t.position);
					foreach (var m in mono)
						m.TouchProcessProc(target, TouchProcessEvent.Press, i);
					break;
				}
				case TouchPhase.Canceled:
				case TouchPhase.Ended:
				{
					mono = mono ?? calcHitData(t.position);
					foreach (var m in mono)
						m.TouchProcessProc(target, TouchProcessEvent.Up, i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Works like TouchProcess, but hit-tests with 2D point overlaps through the main camera.
	/// </summary>
	protected void TouchProcess2D(string target)
    {
        Queue<LocalMono> mono = null;
        if (Input.touchCount == 0)
            return;

        for (int i = 0; i < Input.touchCount; ++i)
        {
            var t = Input.touches[i];
            mono = null;
            switch (t.phase)
            {
                case TouchPhase.Began:
                    {
                        mono = mono ?? calcHitData2D(t.position);
                        foreach (var m in mono)
                            m.TouchProcessProc(target, TouchProcessEvent.Down, i);
						break;
                    }
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    {
                        mono = mono ?? calcHitData2D(t.position);
                        foreach (var m in mono)
                            m.TouchProcessProc(target, TouchProcessEvent.Press, i);
						break;
                    }
                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    {
                        mono = mono ?? calcHitData2D(t.position);
                        foreach (var m in mono)
                            m.TouchProcessProc(target, TouchProcessEvent.Up, i);
						break;
                    }
            }
        }
    }
	
	/// <summary>
	/// For each camera in turn, each touch goes to the hit components from lowest z upward until
	/// one returns true; later cameras still process the same touches.
	/// </summary>
	protected void TouchProcess2DOrdered(string target, params Camera[] cameras)
    {
		Queue<LocalMono> mono = null;

		foreach (var cam in cameras)
		{
			if (Input.touchCount == 0)
				return;
			
			for (int i = 0; i < Input.touchCount; ++i)
			{
				var t = Input.touches[i];
				mono = null;
				switch (t.phase)
				{
				case TouchPhase.Began:
				{
					mono = mono ?? calcHitData2DOrdered(cam, t.position);
					foreach (var m in mono)
						if (m.TouchProcessProc(target, TouchProcessEvent.Down, i))
						break;
					break;
				}
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
				{
					mono = mono ?? calcHitData2DOrdered(cam, t.position);
					foreach (var m in mono)
						if (m.TouchProcessProc(target, TouchProcessEvent.Press, i))
						break;
					break;
				}
				case TouchPhase.Canceled:
				case TouchPhase.Ended:
				{
					mono = mono ?? calcHitData2DOrdered(cam, t.position);
					foreach (var m in mono)
						if (m.TouchProcessProc(target, TouchProcessEvent.Up, i))
						break;
					break;
				}
				}
			}
		}
    }
	
	/// <summary>
	/// Static variant for a single touch that uses only the first touch. For each camera it passes
	/// the world point to the handler along with the event, and stops at the first handler that
	/// returns true.
	/// </summary>
	public static void TouchProcess2DOrderedSingleTap(string target, params Camera[] cameras)
	{
		Queue<LocalMono> mono = null;
		
		foreach (var cam in cameras)
		{
			if (Input.touchCount == 0)
				return;
			
			var t = Input.touches[0];
			// The touch position has z 0, so the world point lies at the camera's own depth; the
			// overlap test uses only its x and y.
			var p = cam.ScreenToWorldPoint(t.position);

			mono = getHitObjects2DOrdered(cam, p);
			switch (t.phase)
			{
			case TouchPhase.Began:
			{
				foreach (var m in mono)
					if (m.TouchProcessProc(target, TouchProcessEvent.Down, 0, p))
						break;
				break;
			}
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
			{
				foreach (var m in mono)
					if (m.TouchProcessProc(target, TouchProcessEvent.Press, 0, p))
						break;
				break;
			}
			case TouchPhase.Canceled:
			case TouchPhase.Ended:
			{
				foreach (var m in mono)
					if (m.TouchProcessProc(target, TouchProcessEvent.Up, 0, p))
						break;
				break;
			}
			}
		}
    }

    protected bool QuitProcess()
    {
        // Needs a key press this frame while Escape is held, and returns true after
        // Application.Quit is requested.
        if(Input.anyKeyDown &&
           Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
            return true;
        }
        return false;
    }

    protected static void LoadLevel(string sceneName)
    {
		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
    }

    protected static string LoadedLevelName
    {
        get
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }
    }
}
