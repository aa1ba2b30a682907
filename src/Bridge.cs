/*
 * A bridge that can be built. A tap charges resourceCount of buildFor through Production.Pay. Once
 * paid, the bridge is marked built and a temporary builder walks to each hidden BridgeBlock in
 * turn, strikes it and reveals it. initBuildable hides the blocks and sets their nav area with
 * false beforehand; each revealed block sets it with true.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bridge : MonoBehaviour
{
	public delegate void TapHandler();
	public TapHandler tapped;
	
	public ResourceType buildFor;
	public int resourceCount;
	
	public BridgeBlock[] blocksToBuild;
	public Transform enterPoint;
	[System.NonSerialized]
	protected bool _isBuilt = false;
	public bool showUsed = false;
	
	private bool walkFlag;
	
	public virtual bool isBuilt
	{
		get {return _isBuilt;}
		set
		{
			// One-way flag: only the first change to true fires tapped and removes the child Trig.
			// False or a repeated true is ignored.
			if (_isBuilt == value || value == false)
			{
				return;
			}
			
			_isBuilt = true;
			
			if (tapped != null)
			{
				tapped();
			}
			
			Trig trig = GetComponentInChildren<Trig>();
			if (trig != null)
			{
				Destroy(trig.gameObject);
			}
		}
	}
	
	protected virtual void OnTap(Vector3 point)
    {
		EnumDictionary dict = new EnumDictionary();
		dict[buildFor] = resourceCount;
		// doUse is passed to Pay as its callback.
		Production.instance.Pay(dict, doUse);
	}
	
	protected void doUse()
	{
		isBuilt = true;
		StartCoroutine(buildRoutine());
	}
	
	private void flagDown()
	{
		walkFlag = false;
	}
	
	private IEnumerator buildRoutine()
	{
		GameObject particlePrefab = ((PrefabData)Data.GetByID(113)).prefab;
		GameObject partIn = Instantiate(particlePrefab) as GameObject;
		partIn.transform.position = enterPoint.position;
		yield return new WaitForSeconds(0.25f);
		
		GameObject workerObject = Instantiate(((MeleeData)Data.GetByID((int)ID.PeasantBuilder)).prefab[0]) as GameObject;
		// The builder is a Furniture-team Attacker kept disabled, so it moves only through the
		// CinematicMover added for each block.
		Attacker worker = workerObject.AddComponent<Attacker>();
		worker.team = UnitTeam.Furniture;
		((Unit)worker).data = Data.GetByID((int)ID.PeasantBuilder) as UnitData;
		worker.Serialize();
		worker.enabled = false;
		worker.transform.position = enterPoint.position;
		
		foreach (BridgeBlock block in blocksToBuild)
		{
			yield return new WaitForSeconds(0.35f);
			Vector3 newPos = block.getPoint(worker.transform.position);
			
			// A new CinematicMover per block walks the worker to the side of the block nearest to
			// it. flagDown runs on arrival and clears walkFlag, which ends the wait loop below.
			CinematicMover mov = workerObject.AddComponent<CinematicMover>();
			mov.sleeper = true;
			mov.target = newPos;
			mov.unit = worker;
			mov.unit.CheckPath(newPos);
			mov.unitReached = flagDown;
			
			walkFlag = true;
			
			while (walkFlag)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.2f);
			// The worker faces the far side point of the block, then strikes three times, about
			// 2.4 seconds in all, before the block appears.
			worker.CheckAnimDirection(block.getPoint(worker.transform.position, false));
			yield return new WaitForEndOfFrame();
			worker.changeAnim(Mover.anim.hit);
			worker.isAttacking = true;
			yield return new WaitForSeconds(1f);
			
			worker.changeAnim(Mover.anim.hit);
			worker.isAttacking = true;
			yield return new WaitForSeconds(1f);
			
			worker.changeAnim(Mover.anim.hit);
			worker.isAttacking = true;
			yield return new WaitForSeconds(0.4f);
			
			block.gameObject.SetActive(true);
			Utils.ApplyNavArea(block.collider.bounds, true, 0);
			yield return new WaitForSeconds(0.35f);
		}
		yield return new WaitForSeconds(0.25f);
		GameObject partOut = Instantiate(particlePrefab) as GameObject;
		partOut.transform.position = worker.transform.position;
		yield return new WaitForSeconds(0.25f);
		Destroy(worker.gameObject);
		Destroy(worker);
	}
	
	public virtual void initBuildable()
	{
		if (isBuilt)
		{
			return;
		}
		// Blocks are taken in hierarchy order, which is also the order the builder visits them.
		blocksToBuild = GetComponentsInChildren<BridgeBlock>();
		foreach (var block in blocksToBuild)
		{
			Utils.ApplyNavArea(block.collider.bounds, false, 0);
			block.gameObject.SetActive(false);
		}
	}
}
