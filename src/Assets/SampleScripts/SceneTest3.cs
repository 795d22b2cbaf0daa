using UnityEngine;

public class Scene3 : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Loads build index 3 from the first Update, continuing the chain.
        Application.LoadLevel(3);
    }
}
