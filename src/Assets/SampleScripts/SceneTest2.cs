using UnityEngine;

public class Scene2 : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Loads build index 2 from the first Update, continuing the chain toward Scene3.
        Application.LoadLevel(2);

    }
}
