/*
 * Logs a message carrying a frame counter through LocalStoredLogManager on every frame.
 */
using UnityEngine;

public class LocalLogTest : MonoBehaviour {

    private int i;
	void Start () {
        i = 0;
	}
	
	void Update () {
        LocalStoredLogManager.Log("hogera", i.ToString(), i, "tag");
        ++i;
	}
}
