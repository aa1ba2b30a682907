using UnityEngine;

public class ModThrowns : MonoBehaviour
{
	public 		int 	damage 		= 100;
	public 		float 	dist		= 1.75f;
	public 		float 	freq		= 1.0f;
	
	private 	float 	lastAttackTime;
	
	private		DamageDealer owner;
	
	private 	BattleUManager 	uManager;
	
	// Use this for initialization
	void Start () 
	{
		owner 		= GetComponent<DamageDealer>();
		uManager 	= Static.instance.uManager as BattleUManager;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Attacks once every freq seconds; lastAttackTime starts at zero, so the first hit lands
		// on the first frame.
		if(Time.time >= lastAttackTime)
		{
			lastAttackTime = Time.time + freq;
			doDamage();
		}
	}
	
	void doDamage()
	{
		var enemies = uManager.GetEnemies(owner.team);
		
		for(int i = 0, count = enemies.Count; i < count; i++)
		{
			// A plain distance, compared against dist in world units.
			float distance = Vector3.Distance( transform.position, enemies[i].transform.position );
			
			if(distance <= dist)
			{
				enemies[i].TakeDamage(damage, owner);
			}
		}
	}
}
