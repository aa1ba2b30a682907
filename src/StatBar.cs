/*
 * Declares a component whose Start and Update are empty, so attaching it adds no behaviour.
 */
using UnityEngine;

#region STATBAR
public class StatBar : MonoBehaviour
{
	void Start()
	{
		
	}
	
	void Update()
	{
	
	}
}
#endregion
