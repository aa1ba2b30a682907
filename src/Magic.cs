using UnityEngine;

public class Magic : MonoBehaviour
{
    //It's a projectile and a range damage
    public UnitRole		role;
	
	public float		bangRange 	= 1.5f;
	public float		damage		= 50;
	
	//currentTransform
	private Transform 	trans;

    //Direction
    private Vector3 	direction;
	
    private BattleUManager uManager;

    void Start()
    {
        uManager = Static.instance.uManager as BattleUManager;
		trans = transform;
		
		Bang();
    }

	private void Bang()
	{
		// The list starts empty and nothing fills it, so the branch below never runs.
		System.Collections.Generic.List<GameObject> units = new System.Collections.Generic.List<GameObject>();
		
        if (units.Count > 0)
        {
            float minRange = bangRange;
			
            foreach (GameObject unit in units)
            {
                if (Vector3.Distance(trans.position, unit.transform.position) <= bangRange)
                {
                    // Damage goes through Invoke by method name with a 0.3 second delay.
                    unit.GetComponent<DamageDealer>().Invoke("TakeDamage", 40, 0.3f);
                }
            }
        }
	}
}
