/*
 * Pooled animated ghost that, on each spawn, is raised by a fixed offset, turned to the isometric
 * rotation and given a random size between 1.1 and 1.35, mirrored half the time. It plays its
 * animation after a random 0.25 to 0.75 second delay and starts expiring one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ghost : SpawnableAnimatedProp
{	
	private static float minScale = 1.1f;
	private static float maxScale = 1.35f;
	
	private static float minDelay = 0.25f;
	private static float maxDelay = 0.75f;	
	
	private static Vector3 offset = new Vector3(0.2f, 0.8f, 0.2f);
	
	protected override void OnSpawned(SpawnPool pool)
	{
		base.OnSpawned(pool);
		StartCoroutine(DelayRoutine());
	}
	
	private IEnumerator DelayRoutine()
	{
		Vector3 scale = Vector3.one * Random.Range(minScale, maxScale);
		if(Random.value > 0.5f)
		{
			scale.x = -scale.x;
		}
		
		transform.position += offset;
		transform.rotation = Hash.isometricRotation;
		transform.localScale = scale;

		yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
		
		animation.Play();
		yield return new WaitForSeconds(1f);
		
		StartCoroutine(ExpireRoutine());
	}
}
