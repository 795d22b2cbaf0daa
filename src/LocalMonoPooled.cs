/*
 * Base for objects that are recycled through a game object pool. SetPoolData records the object's
 * id and its owning pool. ReleaseOnLastUpdate later returns the object to that pool in a
 * late-update callback and calls OnRelease only if the pool accepts it, or it destroys the object
 * when no pool was set. On reuse, OnPreRestart and OnPostRestart run OnAwake and OnStart again
 * only when a subclass overrides the restart flags to true.
 */
using UnityEngine;

public class LocalMonoPooled : LocalMono {

	int pooledId;
	LocalUnityGameObjectPool pool;

	public bool MarkAsPooled;

	protected  virtual bool awakeOnRestart { get { return false; } }
	protected  virtual bool startOnRestart { get { return false; } }

	protected override void OnAwake ()
	{
		MarkAsPooled = false;
		base.OnAwake ();
	}

	/**
	 * Called when released
	 */
	public virtual void OnRelease() {}

	public virtual void OnPreRestart() 
	{
		if (awakeOnRestart)
			OnAwake ();
	}

	public virtual void OnPostRestart() 
	{
		if (startOnRestart)
			OnStart ();
	}

	public void SetPoolData(int id, LocalUnityGameObjectPool p)
	{
		pool = p;
		pooledId = id;
	}

	// for internal use only
	public void ReleaseOnLastUpdate()
	{
		// An inactive object is neither pooled nor destroyed, so calling this on an already hidden
		// object does nothing.
		if (!gameObject.activeSelf)
			return;

		if (pool != null)
			RegisterOnLateUpdate(() => {
				if (pool.PoolGameObject (pooledId, this)) {
					OnRelease ();
				}
			});
		else
			DestroyOnLateUpdate ();
	}
}
