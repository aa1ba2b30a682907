/*
 * Pooled projectile base that flies toward a target, damages it on arrival, then plays an impact
 * effect and a fade. Spawn takes an instance from the "Projectiles" pool and calls Set, which
 * stores the target and damage, picks a random noise offset and starts the expiry routine.
 * DurationRoutine moves the bullet each frame toward destination, which follows the live target
 * when autoTrack is on. It rotates the bullet with the sprite or 3D rotation chosen in Awake.
 * Subclasses override DealDamage, ImpactEffect and Fade.
 */
using UnityEngine;
using System.Collections;

public class Bullet : SpawnableProp
{
	protected static Vector3 projectileOffset = Hash.isometricUpward * 0.65f;
	protected static Vector2 angleCounter = new Vector2(1, -1);
	
	protected DamageDealer target;
	protected Unit from;
		
	protected bool autoTrack;
	protected Vector3 _destination;
	protected Vector3 destination {
		get{
			// While tracking a live target, the destination is recomputed on every read, adding
			// the height offset and the noise fixed in Set; otherwise the stored value is
			// returned.
			if(autoTrack && target != null){
				return target.transform.position + projectileOffset + noise;
			}
			else{
				return _destination;
			}
		}
		set{
			_destination = value;
		}
	}
	protected float rangeSqr = 2f;
	protected int damage = 50;
	protected float noiseAmount = 0.15f;
	protected Vector3 noise = Vector3.zero;
	
	protected virtual void Awake(){
		if(GetComponent<SpriteRenderer>()){
			updateRotationFunc = new EventHandler(UpdateIsometricRotation);
		} else {
			updateRotationFunc = new EventHandler(Update3DRotation);
		}
	}
	
	public static void Spawn(			Transform bulletPrefab, 
								Vector3	initialPosition, 
						DamageDealer 	target, 
						int 			damage, 
								Unit 	from = null){
		Transform t = PoolManager.Pools["Projectiles"].Spawn(	bulletPrefab,
																initialPosition + projectileOffset,
																Hash.isometricRotation );
		
		Bullet bullet = t.GetComponent<Bullet>();
		if(bullet){
			bullet.Set(target, damage, from);
		}
	}
	
	private void Set(DamageDealer target, int damage, Unit from = null, bool autoTrack = true){
		this.target		= target;
		this.damage 	= damage;
		this.from		= from;
		this.autoTrack	= autoTrack;
		// Noise shifts the aim point by up to 0.15 units along both the isometric up and side
		// axes, so bullets spread slightly around the target.
		noise = Hash.isometricUpward * Random.Range(-noiseAmount, noiseAmount) + 
				Hash.isometricSide * Random.Range(-noiseAmount, noiseAmount);
		// With no target, the destination is the bullet's own position, so the flight loop ends at
		// once and only Fade runs.
		destination	= target != null ? target.transform.position + projectileOffset + noise : transform.position;		
		
		this.StartCoroutine(ExpireRoutine());
	}
	
	protected override IEnumerator DurationRoutine()
	{
        BattleBuilding bb = target as BattleBuilding;
        // The stop distance is compared as a squared value. A building of size 3 ends the flight
        // within sqrt(0.6), about 0.77 units; anything else stops within about 0.32 units.
        float fuse = bb ? bb.data.size * 0.2f : 0.1f;

		while(	(transform.position - destination).sqrMagnitude > fuse)
		{
			// Speed is 10 units per second.
			transform.position = Vector3.MoveTowards(transform.position, destination, Time.deltaTime * 10);
            if (updateRotationFunc != null)
            {
                updateRotationFunc.Invoke();
            }
			yield return null;
		}
		
		// Damage applies only if the target still exists and is within sqrt(2), about 1.41 units,
		// of where the bullet stopped, so a target that moved away is missed.
		if( target != null &&
			(transform.position - target.transform.position).sqrMagnitude <= rangeSqr)
		{
			if(!string.IsNullOrEmpty(impactSound)) {
				SoundManager.Play(impactSound, transform.position, 1f);
			}
			
			DealDamage();			
			yield return StartCoroutine(ImpactEffect());
		}
			
		yield return StartCoroutine(Fade());
	}
	
	protected virtual void DealDamage()
	{
		// The source Unit is passed as the attacker only when it is a DamageDealer.
		if(from as DamageDealer){
			target.TakeDamage(damage, from as DamageDealer);
		}
		else{
			target.TakeDamage(damage);
		}
	}
	
	protected virtual IEnumerator Fade(){
		yield return null;
	}
	
	protected delegate void EventHandler();
	protected EventHandler updateRotationFunc;
	
	protected void UpdateIsometricRotation(){
		Vector3 angle = transform.localEulerAngles;
		Vector2 dir = new Vector2(	destination.x - transform.position.x,
									destination.z - transform.position.z);
		// Vector2.Angle is unsigned (0 to 180), so the sign is restored from dir.x + dir.y. For
		// example, direction (0,1) gives 135 degrees, and since 0+1 is positive it stays 135.
		angle.z = Vector2.Angle(angleCounter, dir);
		
		if(dir.x + dir.y < 0){
			angle.z = -angle.z;
		}
		
		transform.localEulerAngles = angle;
	}
	
	protected void Update3DRotation(){
		Quaternion targetRotation = Quaternion.LookRotation(destination - transform.position, Vector3.up);
		// Turns gradually, moving a Time.deltaTime * 5 fraction of the way toward facing the
		// destination each frame.
		transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * 5.0f);
	}
	
	protected virtual IEnumerator ImpactEffect(){ yield return false; }
	public string impactSound;
}
