/*
 * Healing spell that, on Start, applies TakeHeal with its value to every Attacker of the target
 * team within range, then destroys itself after 2.5 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Heal : MagicBullet
{
	protected override void Start()
	{
		base.Start();
        Bang();
		
		Destroy(gameObject, 2.5f);
	}
	
	protected override void Bang()
	{
		base.Bang();
		
		BattleUManager bUManager = Static.instance.uManager as BattleUManager;
        if (bUManager == null)
        {
            return;
        }

        List<DamageDealer> tList = bUManager.getUnitsByTeam(targetTeam);
        foreach (DamageDealer dDealer in tList)
		{
            if (dDealer is Attacker && Vector3.Distance(dDealer.transform.position, transform.position) <= range)
            {
                dDealer.TakeHeal(value);
            }
        }
	}
}
