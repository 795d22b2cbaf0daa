/*
 * Base for prefab table cells: members a subclass must provide throw NotSupportedException until
 * overridden, while the hit test yields an empty string with a null sprite and OnCreateWithSetData
 * does nothing.
 */
using UnityEngine;

public class LocalMonoPrefabCellBase : LocalMono, PrefabTableViewElement {
	protected PrefabTableView parent;
	/// <summary>
	/// Write-only; the value is kept in the protected parent field for subclasses.
	/// </summary>
	public PrefabTableView ParentView {set{parent = value;}}
    public virtual void OnRefresh(PrefabTableView source) {
		throw new System.NotSupportedException();
	}
	public virtual string TrySsHitTest(Vector3 pos, out SsSprite sprite) {
		sprite = null;
		return string.Empty;
	}
	/// <summary>
	/// Auto-properties that only store the neighbouring cells; no linking happens here.
	/// </summary>
	public virtual PrefabTableViewElement NextItem {
		get;set;
	}
	public virtual PrefabTableViewElement PrevItem { get; set; }
	public virtual void OnCreate(PrefabTableView parent, int i)
	{
		throw new System.NotSupportedException();
	}
	public virtual void OnCreateWithSetData(object src)
	{
	}
	
	public virtual void OnRecycle(int i)
	{
		throw new System.NotSupportedException();
	}
	
	public virtual float PrefabWidth {
		get {
			throw new System.NotSupportedException();
		}
	}
	
	public virtual float PrefabHeight {
		get {
			throw new System.NotSupportedException();
		}
	}
	
	public virtual int ElementIndex {
		get {
			throw new System.NotSupportedException();
		}
		set {
			throw new System.NotSupportedException();
		}
	}
	
	public virtual GameObject ThisGameObject {
		get {
			throw new System.NotSupportedException();
		}
	}
}
