using UnityEngine;
using System.Collections;

/// <summary>
/// Draws the resource particles spawned in the world to its HUD bar. Each burst added counts its
/// particles by its emission size, and onParticleHit runs once for each particle as it arrives.
/// The bursts are not its own: their spawnables despawn themselves.
/// </summary>
public class ParticleAttractor2D : MonoBehaviour
{
	public delegate void EventHandler();

	public EventHandler onParticleHit;

	[SerializeField] private int[]	particleCounts = { 1, 2, 3, 5, 10, 20 };	// By EmissionControl.
	[SerializeField] private float	flightTime = 0.5f;		// Seconds for the first particle to arrive.
	[SerializeField] private float	arrivalSpread = 0.5f;	// Seconds over which the burst's particles arrive.

	public void Add(ParticleSystem particles, EmissionControl emission)
	{
		StartCoroutine(AttractRoutine(particleCounts[(int)emission]));
	}

	private IEnumerator AttractRoutine(int count)
	{
		yield return new WaitForSeconds(flightTime);
		for (int i = 0; i < count; i++)
		{
			if (onParticleHit != null)
				onParticleHit();
			if (i < count - 1)
				yield return new WaitForSeconds(arrivalSpread / count);
		}
	}
}
