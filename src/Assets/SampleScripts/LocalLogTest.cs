using UnityEngine;

public class LocalLogTest : MonoBehaviour {

    private int i;
	void Start () {
        i = 0;
	}
	
	void Update () {
        LocalLogManager.log("hogera", i.ToString(), i, "tag");
        ++i;
	}
}
