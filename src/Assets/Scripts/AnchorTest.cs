/*
 * Spawns CharScript prefabs on a countdown run by player updates. The first one appears after 31
 * updates, then every 10 to 14 updates, each 640 units to the right of the main camera. Spawn size
 * grows as the game goes on.
 */
using UnityEngine;

public class AnchorTest : LocalMono {

	public GameObject Prefab;
	public LocalAnchorPoints Aps;
	public GameObject PrefabMessage;
	public GameObject PrefabTreasure;
	public MainCharScript MainChar;
	public GameObject HelperChar;

	int popCount;
	int nextTreasure;
	float nextSize = 1.0f;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		this.popCount = 30;
		this.nextTreasure = 0;
	}

	public void CreateMessage()
	{
		// The message is parented to the main character at its local origin, so it follows the
		// character.
		GameObject msg = GameObjectExt.InstantiateGameObject(PrefabMessage);
		msg.transform.parent = MainChar.transform;
		msg.transform.localPosition = Vector3.zero;
		
		// Gives about a 4% chance per message of raising nextTreasure.
		if (UnityEngine.Random.value < 0.04f) {
			this.nextTreasure++;
		}
	}

	protected override void OnPlayerUpdate ()
	{
		base.OnPlayerUpdate ();
		this.popCount -- ;
		if (this.popCount < 0) {
			CharScript s = GameObjectExt.InstantiateGameObject(this.Prefab).GetComponent<CharScript>();
			s.SetScene(this);
			// Size is 1 plus a random fraction of nextSize. On the first spawn it lies between 1
			// and 2; once the cap is reached it lies between 1 and 10.
			s.SetSize(UnityEngine.Random.value * nextSize + 1);
			s.transform.localPosition 
					= Camera.main.transform.localPosition + new Vector3(640f,0,0);
			nextSize += 0.1f;
			// nextSize grows by 0.1 per spawn and reaches the cap of 9 after 80 spawns.
			if(nextSize > 9f){
				nextSize = 9f;
			}
			// The int overload of Random.Range excludes its upper bound, so the next countdown is
			// 10 to 14.
			popCount = UnityEngine.Random.Range (10, 15);
		}
	}
}
