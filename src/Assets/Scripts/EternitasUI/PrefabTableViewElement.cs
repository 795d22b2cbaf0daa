using UnityEngine;

/// <summary>
/// a cell of a PrefabTableView: the cells are linked in a ring (NextItem / PrevItem) and recycled while scrolling.
/// </summary>
public interface PrefabTableViewElement {
	void OnRefresh(PrefabTableView source);
	string TrySsHitTest(Vector3 pos, out SsSprite sprite);
	PrefabTableViewElement NextItem { get; set; }
	PrefabTableViewElement PrevItem { get; set; }
	void OnCreate(PrefabTableView parent, int i);
	void OnCreateWithSetData(object src);
	void OnRecycle(int i);
	float PrefabWidth { get; }
	float PrefabHeight { get; }
	int ElementIndex { get; set; }
	GameObject ThisGameObject { get; }
}
