/*
 * Altar that the hero walks to and casts at. A tap sends the enchantress toward it, and a
 * DistanceTrigger calls doUse once she is within 1.5 units. castRoutine then plays the hit,
 * switches an off altar to its enable clip and reports the altar's ID through tapped. The state
 * property keeps the Animator clip and the child Trig in step with the AltarState value.
 */
using UnityEngine;
using System.Collections;

public class Altar : MonoBehaviour
{
	public delegate void TapHandler(int i);
	public TapHandler tapped;
	
	public Sprite haveGem;
	public Sprite noGem;
	public SpriteRenderer gemIcon;
	
	public SpriteRenderer[] coloredObjects;
	[SerializeField]
	protected AltarState _state = AltarState.off;
	[System.NonSerialized]
	public int ID;
	
	private Animator anim;
	
	/// <summary>
	/// Setting the state plays the Animator clip named after the enum value, so each AltarState
	/// needs a clip of the same name. The child Trig stays active in every state except on.
	/// </summary>
	public AltarState state
	{
		get { return _state; }
		set
		{ 
			// The Animator is fetched here as well, because state can be set before Start has run.
			if (anim == null)
			{
				anim = GetComponent<Animator>();
			}
			_state = value;
			
			Trig trig = GetComponentInChildren<Trig>();
			if (trig != null)
			{
				trig.gameObject.SetActive(_state != AltarState.on);
			}
			
			anim.Play(_state.ToString());
		}
	}
	
	public Color color
	{
		// Reads only the first renderer; the setter paints all of them the same color.
		get {return coloredObjects[0].color;}
		set
		{
			for (int idx=0; idx < coloredObjects.Length; idx++)
			{
				coloredObjects[idx].color = value;
			}
		}
	}
	
	void Start()
	{
		anim = GetComponent<Animator>();
		anim.Play(state.ToString());
	}
	
	public void unlock()
	{
		if (state == AltarState.locked)
		{
			state = AltarState.off;
			anim.Play(state.ToString());
			gemIcon.sprite = haveGem;
		}
	}
	
	private void OnTap(Vector3 point)
    {
		DistanceTrigger trigger = gameObject.AddComponent<DistanceTrigger>();
		Hero hero = ((ExploreSManager)Static.instance.sManager).enchantress;
		trigger.distance = 1.5f;
		trigger.walker = hero.transform;
		trigger.walkerInRadius = doUse;
		hero.MoveToPoint(transform.position, true, false, true);
	}
	
	private void doUse()
	{
		Hero hero = ((ExploreSManager)Static.instance.sManager).enchantress;
		hero.Stay();
		hero.CheckAnimDirection(transform.position);
		hero.changeAnim(Mover.anim.hit);
		
		StartCoroutine(castRoutine(hero));
	}
	
	private IEnumerator castRoutine(Hero mover)
	{
		yield return new WaitForSeconds(0.6f);
		if (state == AltarState.off)
		{
			anim.Play("enable");
			Trig trig = GetComponentInChildren<Trig>();
			Destroy(trig.gameObject);
		}
		tapped(this.ID);
		yield return new WaitForSeconds(0.4f);
		if (!mover.moved)
		{	
			mover.changeAnim(Mover.anim.stay);
		}
	}
	
	public void animate()
	{
		anim.Play(state.ToString());
	}
}
