/*
 * City barracks building that fills its surroundings with wandering units, matching the unit
 * stacks in its profile data. Start picks the flag icon by the barrack's position in
 * Production.barracks, then waits two frames before populating; loading also repopulates after the
 * end of a frame. Repopulate destroys every unit it tracks and rebuilds the population from the
 * stacks, so repeated calls replace the units rather than add to them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Barrack : CityBuilding
{	
	[SerializeField]
	private SpriteRenderer 	barrackIcon;
	private readonly List<Unit> population = new List<Unit>();
	
	[HideInInspector]
	public PBarrack barracks;
	
	public PBarrack pData { 
		get { return _pData as PBarrack; }
	}
	
	protected override void createProfile()
	{
		_pData = new PBarrack();
	}

	protected IEnumerator Start () 
	{		
		base.Start();
		
		index = Production.barracks.FindIndex(delegate(PBarrack pb){ return pb == pData; });
		// If this profile is not yet in Production.barracks, the next free slot is used: with 3
		// existing barracks the index is 3. That index also picks the icon from
		// GUIManager.instance.barracksIcons.
		if(index == -1)
		{
			index = Production.barracks.Count;
		}
		
		barrackIcon = BattlesExtension.Search(transform, "Flag").GetComponent<SpriteRenderer>();
		barrackIcon.sprite = GUIManager.instance.barracksIcons[index];
		
		yield return null;
		yield return null; // wait to be activated
		
		if(level > 0) {
			Repopulate();
		}
	}

	protected override void OnLoaded()
	{
		base.OnLoaded();
		StartCoroutine(DelayedRepopulate());
	}
	
	public void InitialPopulate()
	{
		if(pData == null)
		{
			return;
		}
		
		foreach(PUnitStack stack in pData.units)
		{
			// Each stack spawns one unit per amount, so stacks of 2 and 3 give five units.
			for(int i = 0; i < stack.amount; i++)
				PopulateBarrack(stack.id);
		}
	}
	
	private IEnumerator DelayedRepopulate()
	{
		yield return new WaitForEndOfFrame();
		Repopulate();
	}
		
	public void Repopulate()
	{
		foreach(Unit unit in population)
		{
			// Units may already have been destroyed elsewhere; Unity's overloaded null check skips
			// them.
			if( unit && unit.gameObject )
			{
				Destroy(unit.gameObject);
			}
		}
		
		population.Clear();
		InitialPopulate();
	}
	
	public void PopulateBarrack(		int 	id)
	{
		Unit unit = Static.instance.uManager.spawn(id, 0, false, true);
		UnitComponent uc = unit.GetComponent<UnitComponent>();	
		
		if(uc)
		{
			uc.ToggleRendererToDefault();
		}
		
		population.Add(unit);
		
		// Units are parented to the barrack's parent, not to the barrack, and placed at a random
		// local point.
		unit.transform.parent = transform.parent;
		unit.transform.localPosition = GetRandomLocalPoint();
		
		(unit as CityMover).Set(this, false, 7.5f, 45f);
	}
	
	public void SmoothPopulateBarrack(		int 	id)
	{
		//used when refreshing barracks from shop purchase.
		
		if(!transform)
		{
			return;
		}
		
		Unit unit = Static.instance.uManager.spawn(id, 0, false, true);
		UnitComponent uc = unit.GetComponent<UnitComponent>();	
		
		if(uc)
		{
			uc.ToggleRendererToDefault();
		}
		
		population.Add(unit);
		
		// Unlike PopulateBarrack, this sets no random position and passes true instead of false to
		// the mover's Set call.
		unit.transform.parent = transform.parent;
		
		(unit as CityMover).Set(this, true, 7.5f, 45f);
	}
}
