/*
 * Hides the Renderer at start, then shows it after WaitTimeSec, or at once if none.
 */
using UnityEngine;
using System.Collections;

public class DelayActive : MonoBehaviour {
	public float WaitTimeSec;

	IEnumerator Start () {
		GetComponent<Renderer>().enabled = false;

		if(WaitTimeSec > 0) {
			yield return new WaitForSeconds(WaitTimeSec);
		}

		GetComponent<Renderer>().enabled = true;
	}
}
