/*
 * Defines a MonoBehaviour base class whose Unity messages forward to overridable hooks, plus a
 * component that positions scene and footer roots through the main camera's LocalCamera. LocalMono
 * adds a queue of deferred actions run in LateUpdate, a dirty flag that triggers OnDraw there, and
 * named lists of touch callbacks that callers register and later dispatch by name. Start runs
 * OnStart unless skipped, then the one-shot OnAfterStart callback, then marks the component
 * started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class LocalGameAnchorPoint : LocalMono {
	public int FooterSize;
	public GameObject FooterRoot;
	public GameObject SceneRoot;

	/// <summary>
	/// Runs when the component is reset in the editor: it creates or reuses the two roots, parents
	/// them here and positions them if the main camera has a LocalCamera. OnStart repeats the
	/// positioning at runtime.
	/// </summary>
	protected override void OnReset() {
		base.OnReset();
		this.FooterSize = 124;

		SceneRoot = Ext.GetOrCreateGameObject("SceneRoot");
		SceneRoot.transform.parent = transform;
		FooterRoot = Ext.GetOrCreateGameObject("FooterRoot");
		FooterRoot.transform.parent = transform;

		var lc = Camera.main.GetComponent<LocalCamera>();
		if (lc == null) return;
		lc.SetGamePosition(SceneRoot, FooterRoot, FooterSize);
	}

	protected override void OnStart () {
		base.OnStart ();
		var lc = Camera.main.GetComponent<LocalCamera>();
		if (lc == null) return;
		lc.SetGamePosition(SceneRoot, FooterRoot, FooterSize);
	}
}

public class LocalMono : MonoBehaviour {
	bool dirtyFlag;
	Dictionary<string, TouchCallbackQueue> touchProcesses;
	Queue<System.Action> tasksOnLateUpdate;

	public System.Action OnAfterStart = () => {
	};

	public virtual void SetDirtyFlag() {
		this.dirtyFlag = true;
	}

	public virtual void OnTouched(GameObject source, TouchProcessEvent tpe, int button) {

	}
	public virtual void OnTouchedWithPos(GameObject source, TouchProcessEvent tpe, int button, Vector2 pos) {

	}
	public virtual void OnTouchPressed(GameObject source, int button) {

	}

	/// <summary>
	/// Queued actions run in the next LateUpdate in registration order, after which the whole queue
	/// is dropped; the queue is created lazily.
	/// </summary>
	public void RegisterOnLateUpdate(System.Action act) {
		if (tasksOnLateUpdate == null) tasksOnLateUpdate = new Queue<System.Action>();
		tasksOnLateUpdate.Enqueue(act);
	}

	public void RegisterTouchProc(string target, System.Action<TouchProcessEvent, int> act) {
		if (touchProcesses == null) touchProcesses = new Dictionary<string, TouchCallbackQueue>();
		if (!touchProcesses.ContainsKey(target)) touchProcesses[target] = new TouchCallbackQueue();
		touchProcesses[target].EnqueueSimpleAction(act);
	}

	public void RegisterPointTouchProc(string target, System.Action<TouchProcessEvent, int, Vector2> act) {
		if (touchProcesses == null) touchProcesses = new Dictionary<string, TouchCallbackQueue>();
		if (!touchProcesses.ContainsKey(target)) touchProcesses[target] = new TouchCallbackQueue();
		touchProcesses[target].EnqueuePositionAction(act);
	}

	
	public bool TouchProcessProc(string target, TouchProcessEvent tpe, int btn) {
		return TouchProcessProc(target, tpe, btn, Vector2.zero);
	}
    
    /// <summary>
    /// Calls every entry registered under target, running each entry's simple and position
    /// callbacks in turn. Returns true only if that target's queue held an entry; an unknown target
    /// returns false and calls nothing.
    /// </summary>
    public bool TouchProcessProc(string target, TouchProcessEvent tpe, int btn, Vector2 inputPoint) {

		if (touchProcesses == null) touchProcesses = new Dictionary<string, TouchCallbackQueue>();

		if(!touchProcesses.ContainsKey(target)) {
			return false;
		}

		Queue<TouchCallbackEntry> tasks = touchProcesses[target];
        bool processed = false;

		foreach(TouchCallbackEntry a1 in tasks) {
			if(a1.simpleAction != null) {
				a1.simpleAction(tpe, btn);
			}
            if (a1.positionAction != null) {
                a1.positionAction(tpe, btn, inputPoint);
            }
            processed = true;
        }

		return processed;
    }

	/// <summary>
	/// Subclasses can override this to destroy something other than the whole GameObject.
	/// </summary>
	protected virtual UnityEngine.Object DestroyOnLateUpdateTarget {
        get { return this.gameObject; }
	}

	public void DestroyOnLateUpdate() {
		this.RegisterOnLateUpdate(()=>{
			DestroySafety(DestroyOnLateUpdateTarget);
		});
	}

	public void RemoveThisComponentOnLateUpdate() {
		this.RegisterOnLateUpdate(()=>{
			DestroySafety(this);
		});
	}

	void Awake() {
		dirtyFlag = false;
		this.skipOnStartFromStart = false;
		OnAwake();
	}

	/// <summary>
	/// Set through SetSkipOnStartFromStart before Start runs to suppress the OnStart call;
	/// OnAfterStart still runs.
	/// </summary>
	bool skipOnStartFromStart;
	public void SetSkipOnStartFromStart() {
		this.skipOnStartFromStart = true;
	}

	public bool IsStarted {get {
			return this.isOnStartFinished;
		}}
	bool isOnStartFinished;
	void Start() {
		if(!skipOnStartFromStart) {
			OnStart();
		}
		OnAfterStart();
	
		// Replaced with an empty action so callbacks attached before Start fire only once.
		OnAfterStart = () => {};

		isOnStartFinished = true;
	}

	protected virtual void OnStart() {
	}

	protected virtual void OnAwake() {

	}

	void Update() {
		OnPlayerUpdate();
	}

	protected virtual void OnPlayerUpdate() {

	}

	protected virtual void OnEditorUpdate () {
		OnDraw();
	}

	void LateUpdate() {
		OnLateUpdate();
	}

	/// <summary>
	/// Overrides should call base so queued actions and pending redraws still run. Queued actions
	/// run before the dirty check, so an action that sets the dirty flag gets OnDraw in the same
	/// frame.
	/// </summary>
	protected virtual void OnLateUpdate() {
		if (tasksOnLateUpdate != null) {
			foreach(System.Action a in tasksOnLateUpdate) {
				a();
			}
			this.tasksOnLateUpdate = null;
		}

		if(dirtyFlag) {
			OnDraw();
			dirtyFlag = false;
		}
	}

	void OnDestroy() {
		OnDestroyChain();
	}

	protected virtual void OnDestroyChain() {

	}

	protected virtual void OnDraw() {
	}

	void Reset() {
		OnReset();
	}

	protected virtual void OnReset() { }
	
	public virtual void ForceOnDraw(LocalMono callee) {
		OnDraw();
	}

	void OnApplicationFocus(bool focusStatus) {
		OnChangeFocus(focusStatus);
	}

	protected virtual void OnChangeFocus(bool focusStatus) {}

	void OnApplicationPause(bool pauseStatus) {
		OnAppPause(pauseStatus);
	}

	protected virtual void OnAppPause(bool isPause) {}

	private void OnApplicationQuit() {
		OnAppQuit();
	}

	protected virtual void OnAppQuit() {}

	public void DoNotDestroyMeOnLoad() {
		DontDestroyOnLoad(gameObject);
	}

#region Utility

	public static void DestroySafety(UnityEngine.Object obj) {
		// The null check uses Unity's overloaded equality, so objects that are already destroyed
		// are skipped as well.
		if (obj == null) return;
		Destroy(obj);
	}
	
	public void DisableAll() {
		this.enabled = false;
		if (this.GetComponent<Renderer>() != null) {
			this.GetComponent<Renderer>().enabled = false;
		}

		if (this.GetComponent<Collider2D>() != null) {
			this.GetComponent<Collider2D>().enabled = false;
		}

		if (this.GetComponent<Collider>() != null) {
			this.GetComponent<Collider>().enabled = false;
		}
		
		this.gameObject.SetActive(false);
	}
	
	public Vector3 SetLocalPosition(float x, float y) {
		var result = new Vector3(x, y, 0);
		gameObject.transform.localPosition = result;

		return result;
	}

	/// <summary>
	/// Keeps the current z and replaces only x and y, unlike the float overload, which sets z to 0.
	/// </summary>
	public Vector3 SetLocalPosition(Vector2 xy) {
		var myt = this.transform.localPosition;
		myt.x = xy.x; myt.y = xy.y;
		var result = myt;
		gameObject.transform.localPosition = result;

		return result;
	}
#endregion
}
