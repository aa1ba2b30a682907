using UnityEngine;

/// <summary>
/// A city building with no extra behaviour of its own.
/// </summary>
public class Castle : CityBuilding 
{	
	// Use this for initialization
	void Start () {
	}
}
