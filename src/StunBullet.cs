/*
 * Particle bullet that, on a hit, stops an Attacker target for stunDuration, then deals normal
 * damage.
 */
using UnityEngine;

public class StunBullet : ParticleBullet 
{
	public float stunDuration;
	
	protected override void DealDamage()
	{
		if(target as Attacker)
		{
			(target as Attacker).StopUnit(stunDuration);
		}
		
		base.DealDamage();
	}
}
