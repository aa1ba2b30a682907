/*
 * Falling fireball spell. On Start it records its spawn point as the landing spot, moves itself up
 * and sideways, and schedules its own destruction after 2.5 seconds. Update flies it back to that
 * spot at 8 units per second. On arrival, Bang plays the sound, an optional effect and camera
 * shake, then damages melee units of the target team within range.
 */
using UnityEngine;

public class FireBall : MagicBullet
{
	public	Vector3	movePos;
    public GameObject effect;
	
	private bool move = true;
	
	protected override void Start()
	{
		movePos = transform.position;
        // Subtracting (0.5, -6, -1.5) raises it 6 units and shifts x by -0.5 and z by +1.5, so the
        // fall covers about 6.2 units, roughly 0.8 seconds at speed 8.
        transform.position -= new Vector3(0.5f, -6, -1.5f);
		
		Destroy(gameObject, 2.5f);
	}
	
	protected override void Bang()
	{
		base.Bang();
        if (effect != null)
        {
            effect = Instantiate(effect) as GameObject;
            effect.transform.position = transform.position;
            Destroy(effect.gameObject, 2.5f);
        }      
		
        GameCamera.SetCameraShake(20, false, 1f);
		
        BattleUManager bUManager = Static.instance.uManager as BattleUManager;
        if (bUManager == null)
        {
            return;
        }

        System.Collections.Generic.List<DamageDealer> tList = bUManager.getUnitsByTeam(targetTeam);
        foreach (DamageDealer dDealer in tList)
        {
            if (Vector3.Distance(dDealer.transform.position, transform.position) <= range)
            {
                if (dDealer.data as MeleeData)
                {
                    dDealer.TakeDamage(value);
                }
            }
        }
	}
	
	private void Update()
	{
        if (move)
        {
            transform.position = Vector3.MoveTowards(transform.position, movePos, Time.deltaTime * 8);
            // The 0.01 threshold is squared, so Bang fires within 0.1 units; move is then cleared
            // so it fires only once.
            if ((transform.position - movePos).sqrMagnitude < 0.01f)
            {
				Bang();
                move = false;
            }
        }
	}
}
