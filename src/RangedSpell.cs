/*
 * Spell that, once started, spawns data.bulletCount[idx] magic bullets one at a time, each given
 * the team, range and value for the current idx.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RangedSpell : Spell
{
	public SpellRangedData data
	{
		get { return _data as SpellRangedData; }
	}
	
	protected override void Start()
	{
		base.Start();
		StartCoroutine(Cast());
	}
		
	IEnumerator Cast()
	{		
		for(int i = 0; i < data.bulletCount[idx]; i++)
		{
			MagicBullet bullet = Instantiate(data.bullet) as MagicBullet;
			bullet.targetTeam = data.team;
			bullet.range = data.bulletRange[idx];
			bullet.value = data.bulletValue[idx];
			
			// Each bullet lands up to one unit off on x and z, scaled by randomFactor.
			bullet.transform.position = transform.position +
										new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)) * data.randomFactor;
			
			// Bullets are spaced by the per-idx delay.
			yield return new WaitForSeconds(data.bulletDelay[idx]);
		}
	}
}
