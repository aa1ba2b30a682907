/*
 * Battle unit that holds a landing spot, hits its target once it is within attack range, and flies
 * to the next waypoint each time its health falls to a threshold. A flight is a rise animation, a
 * step toward nextLanding on each Update, and a landing animation. The halfState flag blocks
 * movement while those animations play and is cleared by halfStateEnded. Targets are looked up at
 * most once per second among the manager's enemies of its team, and never in an ExploreSManager
 * scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class Dragon : Mover
{
	public Transform myDragon;

	public List<Transform> wayPoints;
	/// <summary>
	/// Health percentage that starts the next flight; it drops by 35 after each one, so 65 starts
	/// flights at 65% and then at 30%.
	/// </summary>
	public float nextMove = 0;
	public Vector3 nextLanding;
	public bool onTheMove = false;
	
	public bool halfState = false;
	
	protected float lastAttackTime;
	protected float lastSearchTime;
	
	protected List<DamageDealer> searchTargets = new List<DamageDealer>();

	public bool isAttacking;
	/// <summary>
	/// The default of float.MaxValue lets any enemy qualify.
	/// </summary>
	public float searchRadius = float.MaxValue;
	
	public DamageDealer target;
	protected Transform targetTrans;

	protected BattleUManager uManager;

	protected override void Start()
	{
		base.Start();

		uManager = Static.instance.uManager as BattleUManager; 
	}

	protected override void Awake()
	{
		base.Awake();
		// A unit that starts reverted has its own rotation zeroed and the model set to a fixed
		// tilt of -48, 45, 0.
		if (_reverted) {
			transform.eulerAngles = Vector3.zero;
			myDragon.transform.eulerAngles = new Vector3(-48f, 45f, 0f);
		}

	}

	protected virtual void Update()
	{
		if (onTheMove) 
		{
			// While flying, it neither searches nor attacks.
			MoveTo(nextLanding);		
			return;
		}

		if (target != null)
		{
			float dist = Vector3.Distance(trans.position, targetTrans.position);
			// Out of range it just waits; it never moves toward its target.
			if (dist <= data.attackRange) AttackTarget();	
		}else if (!(Static.instance.sManager is ExploreSManager))
			{
				SearchTarget();
			}
	}

	public void halfStateEnded()
	{
		halfState = false;

		// A landing finishes only at nextLanding; after a rise, this call just frees MoveTo so the
		// flight can begin.
		if (Vector3.Distance(transform.position, nextLanding) <= 0.05f) { onTheMove = false; changeAnim(anim.stay); }
	}

	public override void MoveTo(Vector3 point)
	{
		if (halfState) return;

		base.MoveTo(point);

		// Arrival within 0.05 locks movement again and plays the landing state until
		// halfStateEnded runs.
		if (Vector3.Distance(transform.position, nextLanding) <= 0.05f) {
			halfState = true;
			playAnim("land" + curDirection.ToString(), 1, false);
		}
	}

	public virtual void SearchTarget()
	{
		if (Time.time < lastSearchTime)
			return;
		
		// lastSearchTime holds the earliest time of the next search, one second from now.
		lastSearchTime = Time.time + 1;
		
		searchTargets = uManager.GetEnemies(team);

		Vector3 pos = transform.position;
		float minDistance = searchRadius;
		int closest = -1;
		
		// Picks the closest enemy strictly inside searchRadius; if none is found, the target is
		// left unchanged and the unit idles.
		for (int i = 0; i < searchTargets.Count; i++)
		{
			float dist = Vector3.Distance(pos, searchTargets[i].transform.position);
			
			if (dist < minDistance) 
			{
				closest = i;
				minDistance = dist;
			}
		}
		
		if (closest >= 0)
		{
			SetTarget(searchTargets[closest]);			
		}else changeAnim(anim.stay);
	}

	public override void TakeDamage (int damageTaken, DamageDealer from)
	{
		base.TakeDamage (damageTaken, from);

		if (onTheMove) return;

		// Example: 60 HP of 200 is 30%, so a threshold of 30 starts a flight and drops to -5. A
		// flight takes priority over retargeting.
		if ((100f * HP / data.maxHP[idx]) <= nextMove) { nextMove -= 35f; moveToNext(); return; }
		
		if (from == null || from == target) return;
		
		// Switches to the attacker if there is no target, if the attacker is closer, or if the
		// current target is exactly a BattleBuilding or LootableBuilding; subclasses of those do
		// not count.
		if (target ==  null || Vector3.Distance(trans.position, from.transform.position) < Vector3.Distance(trans.position, targetTrans.position) || target.GetType() == typeof(BattleBuilding) || target.GetType() == typeof(LootableBuilding))
		{
			SetTarget(from);
		}
	}

	public void moveToNext()
	{
		// Each flight takes and removes the first waypoint, so there must be one for every flight.
		nextLanding = wayPoints[0].position;
		wayPoints.RemoveAt(0);

		onTheMove = true; halfState = true;

		CheckAnimDirection(nextLanding);

		playAnim("rise" + curDirection.ToString(), 1f, false);
	}

	public void SetTarget(DamageDealer targ)
	{
		target = targ;
		targetTrans = targ.transform;
	}
	
	protected virtual void AttackTarget()
	{
		if (Time.time >= lastAttackTime)
		{
			// attackSpeed is the number of seconds between attacks; searching is also held off
			// until the next attack is due.
			lastAttackTime = Time.time + data.attackSpeed;			
			lastSearchTime = lastAttackTime;
			
			CheckAnimDirection(target.transform.position);
			changeAnim(anim.hit);

			isAttacking = true;
		}
	}
	
	public virtual void StopUnit(float delay)
	{
		// During a hit the delay is added to the pending cooldown; otherwise it counts from now.
		lastAttackTime = curAnimation == anim.hit ? lastAttackTime + delay : Time.time + delay;
		lastSearchTime = lastAttackTime;
		
		changeAnim(anim.stay);

		isAttacking = false;
	}	
	
	/// <summary>
	/// Clearing isAttacking first limits damage to once per AttackTarget; a destroyed or missing
	/// target takes none.
	/// </summary>
	public virtual void doAttack()
	{
		if (!isAttacking) return;

		isAttacking = false;

		if (unitComponent && unitComponent.hasAttackSound) 		
			SoundManager.Play(unitComponent.attackClipName, transform.position, 1f);

		if (!target) return;
		
		target.TakeDamage(data.damage[idx], this);
	}

	protected override bool revert
	{
		get { return _reverted; }
		set 
		{
			if (_reverted == value) return;
			myDragon.Rotate(new Vector3(0f, 180f, 0f));
			_reverted = value;
		}
	}
	
	public override void OnDeath()
	{
		base.OnDeath();

		// The ghost effect spawns only when the dragon is on screen.
		if (!GameCamera.ScreenContainsPoint(transform.position)) return;

		PoolManager.Pools["Combat"].Spawn("Ghost", transform.position, Quaternion.identity);

	}
}
