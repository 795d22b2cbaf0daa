using UnityEngine;

public class Scene1 : MonoBehaviour {

	// Use this for initialization
    void Awake()
    {
        // Set in Awake, before the first Update switches scene.
        Application.targetFrameRate = 60;
    }

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Loads build index 1 on every Update; Scene1 to Scene4 load 1, 2, 3, 0 in a loop.
        Application.LoadLevel(1);

    }
}
