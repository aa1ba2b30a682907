/*
 * Component whose Start and Update are empty, so it holds no state.
 */
using UnityEngine;

public class SummonData : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
		
	}
}
