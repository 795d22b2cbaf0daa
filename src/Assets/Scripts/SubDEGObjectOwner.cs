using UnityEngine;

/// <summary>
/// 弾やエフェクトなどの子オブジェクトのプレハブを持つ敵.
/// ステージがGetSubObjectsのプレハブをプールに登録し、そのプールIDをOnRegisterPrefabsで渡す.
/// </summary>
public interface SubDEGObjectOwner
{
	GameObject[] GetSubObjects();
	void OnRegisterPrefabs(int[] ids);
}
