/*
 * Bullet drawn by the particle system on its first child. Emission starts on enable, and the
 * system is cleared and rewound on disable so the bullet can be reused. Its fade stops emission,
 * then checks every half second until all particles have died.
 */
using UnityEngine;
using System.Collections;

public class ParticleBullet : Bullet
{
	private ParticleSystem ps;
	
	protected override void Awake()
	{
		base.Awake();
		ps = transform.GetChild(0).particleSystem;
	}
	
	private void OnEnable()
	{
		BattlesExtension.StartEmission(transform, true);
	}
	
	private void OnDisable()
	{
		ps.Clear(true);
		BattlesExtension.RewindParticles(transform);
	}
	
	protected override IEnumerator ImpactEffect()
	{
		yield return null;
	}
	
	protected override IEnumerator Fade()
	{
		BattlesExtension.StopEmission(transform);
		while(ps.IsAlive(true))
		{
			yield return new WaitForSeconds(0.5f);
		}
	}
}
