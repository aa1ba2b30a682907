/*
 * Base for units with health and a team. Setting HP raises onHpChanged, and TakeDamage raises
 * onHpRanOut once HP reaches zero or below, after which the dead flag blocks further damage.
 * TakeHeal raises HP up to the level's maximum plus the HP modifier. OnDeath is empty here for
 * subclasses to extend.
 */
using UnityEngine;

public class DamageDealer : Unit 
{
	public delegate void DamageDealerEventHandler(DamageDealer dd);

	public const int MOD_DMG = 0;
	public const int MOD_HP = 1;
	public const int MOD_SPD = 2;

	public UnitData data
	{
		get { return _data as UnitData; }
	}

	public UnitTeam team;
	private int _HP;
	public int HP
	{
		get { return _HP; }
		set 
		{
			_HP = value;

			if (onHpChanged != null)
				onHpChanged(this);
		}
	}
	public DamageDealerEventHandler onHpChanged;
	public DamageDealerEventHandler onHpRanOut;

	private UnitComponent uc;

	public bool dead;

	/// <summary>
	/// Modifiers indexed by MOD_DMG, MOD_HP and MOD_SPD.
	/// </summary>
	public int[] mod = new int[3];
	
	protected override void Start()
	{
		base.Start();

		FloatingGUI.instance.DispatchHealtbar(this);

		// Starting HP is the maximum for level idx plus the HP modifier, or 1 without data. It is
		// written to _HP, so onHpChanged does not fire.
		_HP = data ? data.maxHP[idx] + mod[MOD_HP] : 1;

		uc = GetComponent<UnitComponent>();
	}

	public virtual void TakeDamage(int damageTaken)
	{
		if (dead) return;
		
		if (uc)
			uc.Flash();
		
		// HP is not clamped: 5 damage on 3 HP leaves -2.
		HP -= damageTaken;

		if (HP <= 0)
		{
			dead = true;
			
			if (onHpRanOut != null)
				onHpRanOut(this);
		}
	}

	public virtual void TakeDamage(int damageTaken, DamageDealer from)
	{		
		// The source is ignored here; overrides can react to it.
		TakeDamage(damageTaken);
	}

	public virtual void TakeHeal(int hpTaken)
	{
		if (uc)
			uc.Flash();
		
		FloatingGUI.instance.ShowNumber(hpTaken, Color.green, transform.position);

		// Example: maximum 100 with a modifier of 20 and HP 110; a heal of 30 stops at 120.
		HP = Mathf.Min(HP + hpTaken, data.maxHP[idx] + mod[MOD_HP]);
	}

	public virtual void OnDeath()
	{

	}
}
