using UnityEngine;

/// <summary>
/// One-shot. On the first Update it calls Target once, then clears Target and disables itself.
/// </summary>
public class AutoFreezer : MonoBehaviour {

	public SsSprite Target;

	/// <summary>
	/// Unity calls this when the component is added or reset, so Target defaults to the sibling
	/// component.
	/// </summary>
	void Reset(){
		Target = GetComponent<SsSprite>();
	}
	// Update is called once per frame
	void Update () {
		if(Target != null){
			Target.SetForceStopUpdateAlwaysAtEndFrame();
		}
		Target=null;
		this.enabled=false;
	}
}
