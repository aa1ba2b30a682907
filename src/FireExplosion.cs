/*
 * Instant fire explosion that, on Start, damages every melee unit of the target team within range,
 * then is destroyed after 2.5 seconds.
 */
using UnityEngine;

public class FireExplosion : MagicBullet 
{
	protected override void Start()
	{
		Destroy(gameObject, 2.5f);
		Bang();
	}
	
	protected override void Bang()
	{
		base.Bang();
		
		BattleUManager bUManager = Static.instance.uManager as BattleUManager;
		if (bUManager == null) {
			return;
		}
		
		System.Collections.Generic.List<DamageDealer> tList = bUManager.getUnitsByTeam(targetTeam);
		foreach (DamageDealer dDealer in tList) {
			if (Vector3.Distance(dDealer.transform.position,transform.position) <= range) {
				if (dDealer.data as MeleeData) {
					dDealer.TakeDamage(value);
				}
			}
		}
	}
}
