/*
 * Moves a city unit around a CityBuilding and drives its Animator. State names join an anim value
 * with a direct value, such as walk_up, and left or right facing comes from turning the transform
 * 180 degrees. Set either places the unit or walks it out from the building centre, then patrols
 * random local points with random pauses between them. Build walks it to an outer point, then
 * loops walking to a point and playing hits. Target points are local to the parent's position, so
 * the unit needs a parent.
 */
using UnityEngine;
using System.Collections;

public class CityMover : Unit 
{
	public float scale = 1f;

	/// <summary>
	/// Unwraps a CityUnitData to its inner MeleeData; otherwise it casts _data directly, which
	/// gives null if it is neither.
	/// </summary>
	public MeleeData data
	{
		get
		{
			if ((_data as CityUnitData) == null)
				return _data as MeleeData;
			else
				return (_data as CityUnitData).data as MeleeData;
		}
	}	

	public UnitComponent unitComponent
	{
		get;
		protected set;
	}

	protected virtual void Start()
	{
		base.Start();

		unitComponent = GetComponent<UnitComponent>();

		// revert and CheckAnimDirection read trans, so they depend on Start having run.
		trans = transform;
		
		animator = GetComponent<Animator>();
	}

	protected virtual void MoveTo(Vector3 point)
	{
		changeAnim(anim.walk);

		// Each call moves at most moveSpeed times deltaTime toward the point and never overshoots
		// it.
		transform.position = Vector3.MoveTowards(transform.position, point, Time.deltaTime * data.moveSpeed);
	}

	protected void CheckAnimDirection(Vector3 targPosition)
	{
		// Atan2 of the offset after a 226 degree turn about Y gives an angle from -pi to pi in
		// radians. A negative angle flips the facing, and its size picks the direction: under 1.25
		// up, under 2 side, otherwise down. Example: a turned offset of (0, 0, -1) gives -1.57, so
		// the unit flips and uses side.
		Vector3 deltaDir = Quaternion.Euler(new Vector3(0, 226, 0)) * (targPosition - trans.position);
		float arctang = Mathf.Atan2(deltaDir.z, deltaDir.x);
		revert = arctang < 0;
		arctang = Mathf.Abs(arctang);

		if (arctang < 1.25)
		{
			changeAnimDirection(direct._up);
		}else if (arctang < 2f)
		{
			changeAnimDirection(direct._side);
		}else
		{
			changeAnimDirection(direct._down);
		}		
	}

	anim curAnimation = anim.stay;
	direct curDirection = direct._down;
	
	public void changeAnim(anim animId)
	{
		// Asking for the current animation again does nothing, except for hit, which restarts on
		// every call so that repeated hits replay.
		if (animId == curAnimation && animId != anim.hit) return;
		
		curAnimation = animId;

		if (animId == anim.hit)
            animator.SetFloat("hitSwitch", UnityEngine.Random.value);

		// Walk plays at moveSpeed times scale and other states at 1. playAnim blends that value
		// halfway toward 1, so a speed of 3 plays at 2. Non-hit states start at a random
		// normalized time, and hit starts from 0.
		playAnim(curAnimation + curDirection.ToString(), curAnimation == anim.walk ? data.moveSpeed * scale : 1, curAnimation != anim.hit);
	}

	protected void changeAnimDirection(direct dirId)
	{
		if (dirId == curDirection) return;
		
		curDirection = dirId;

		playAnim(curAnimation + curDirection.ToString(), curAnimation == anim.walk ? data.moveSpeed * scale : 1, curAnimation != anim.hit);
	}
	
	private void playAnim(string animName, float speed, bool random)
	{
		animator.speed = Mathf.Lerp(1, speed, .5f);
		animator.CrossFade(animName, 0, 0, random ? UnityEngine.Random.value : 0);
	}
	
	/// <summary>
	/// A new value turns trans 180 degrees about Y; setting the same value again does nothing,
	/// which keeps the rotation from flipping twice.
	/// </summary>
	protected bool revert
	{
		get { return _reverted; }
		set 
		{
			if (_reverted == value) return;
			trans.Rotate(new Vector3(0f, 180f, 0f));
			_reverted = value;
		}
	}

	protected Transform trans;

	private bool _reverted = false;
	private Animator animator;

	protected CityBuilding cityBuilding;
	protected Vector3 localTargetPoint;

	/// <summary>
	/// Together with maxIntensity, the range in seconds of the pause before each patrol walk.
	/// </summary>
	protected float minIntensity;
	protected float maxIntensity;
	
	public virtual void Build(CityBuilding cityBuilding, bool smooth = false, float minIntensity = 7.5f, float maxIntensity = 45f)
	{
		this.minIntensity = minIntensity;
		this.maxIntensity = maxIntensity;
		this.cityBuilding = cityBuilding;

		StartCoroutine(BuildRoutine());
	}

	/// <summary>
	/// This routine never ends. After the first walk, each loop walks to a random local point,
	/// faces the building centre, waits 1 s and plays 1 to 9 hits one second apart.
	/// </summary>
	IEnumerator BuildRoutine()
	{
		transform.position = cityBuilding.centerPosition;

		yield return new WaitForEndOfFrame();

		localTargetPoint = cityBuilding.GetRandomOutterPoint();

		yield return StartCoroutine(MoveRoutine());

		while (true)
		{
			localTargetPoint = cityBuilding.GetRandomLocalPoint();
			yield return StartCoroutine(MoveRoutine());

			CheckAnimDirection(cityBuilding.centerPosition);

			int hitsAmount = UnityEngine.Random.Range(1, 10);
			yield return new WaitForSeconds(1);

			for (int i = 0; i < hitsAmount; i++)
			{
				changeAnim(anim.hit);
				yield return new WaitForSeconds(1);
			}
		}
	}

	public void doAttack()
	{
		// Only plays the attack sound, at quarter volume; no damage is dealt.
		if (unitComponent && unitComponent.hasAttackSound)
			SoundManager.Play(unitComponent.attackClipName, transform.position, 0.25f);
	}

	/// <summary>
	/// Each call starts a new coroutine alongside any already running on this unit.
	/// </summary>
	public virtual void Set(CityBuilding cityBuilding, bool smooth = false, float minIntensity = 7.5f, float maxIntensity = 45f)
	{
		this.minIntensity = minIntensity;
		this.maxIntensity = maxIntensity;
		this.cityBuilding = cityBuilding;

		if (smooth)
		{
			StartCoroutine(SmoothPopup());
		}
		else
		{
			StartCoroutine(InstantPopup());
		}
	}
		
	protected virtual IEnumerator InstantPopup()
	{
		yield return new WaitForEndOfFrame();

		localTargetPoint = cityBuilding.GetRandomLocalPoint();

		// The unit only turns to face the point; it stays where it is until the patrol's first
		// walk to a new point.
		CheckAnimDirection(transform.parent.position + localTargetPoint);

		StartCoroutine(PatrolRoutine());
	}

	protected virtual IEnumerator SmoothPopup()
	{
		transform.position = cityBuilding.centerPosition;

		yield return new WaitForEndOfFrame();

		localTargetPoint = cityBuilding.GetRandomLocalPoint();

		yield return StartCoroutine(MoveRoutine());

		StartCoroutine(PatrolRoutine());
	}

	protected virtual IEnumerator PatrolRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(minIntensity, maxIntensity));

			localTargetPoint = cityBuilding.GetRandomLocalPoint();

			yield return StartCoroutine(MoveRoutine());
		}
	}

	protected virtual IEnumerator MoveRoutine()
	{
		// The walk ends within 0.1 units of the target (a squared distance of 0.01), and then the
		// unit switches to stay.
		while ((transform.localPosition - localTargetPoint).sqrMagnitude > 0.01f)
		{
			MoveTo(transform.parent.position + localTargetPoint);
			CheckAnimDirection(transform.parent.position + localTargetPoint);

			yield return null;
		}

		changeAnim(anim.stay);
	}

	/// <summary>
	/// Values join with direct names to form Animator state names, so renaming one requires
	/// matching states.
	/// </summary>
	public enum anim
	{
		walk,
		hit,
		stay
	}

	protected enum direct
	{
		_up,
		_side,
		_down
	}
}
