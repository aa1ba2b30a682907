using UnityEngine;

/// <summary>
/// Has empty Start and Update methods.
/// </summary>
public class CloudIcon : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
