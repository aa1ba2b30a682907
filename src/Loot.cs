/*
 * Tappable loot on the explore map. A tap makes the champion walk to it, unless showUsed is set,
 * in which case it is looted at once. Within the stop radius, doUse plays the hit and castRoutine
 * loots it either directly or through a collect clip. isLooted is a one-way flag that fires
 * tapped, removes the Trig, opens the object and sets its nav area. doLoot also saves the game and
 * pays the drop to the player. GetBounds supplies the box used for nav areas, facing and gizmos.
 */
using UnityEngine;
using System.Collections;

public class Loot : MonoBehaviour
{
	public enum LootType
	{
		none,
		coin,
		wood,
		stone,
		emerald,
		keystone,
		token
	}
	
	public delegate void TapHandler();
	
	public TapHandler tapped;
	
	public LootType dropType;
	public int dropCount;
	
	[System.NonSerialized]
	protected bool looted = false;
	
	public bool showUsed = false;
	
	public Vector2 stopBounds = Vector2.one;
	public Vector2 stopCenter = Vector2.zero;
	
	public virtual bool isLooted
	{
		get { return looted;}
		set
		{
			// Only the first change to true takes effect. After it, the object stays visible only
			// if showUsed is set.
			if (looted == value || value == false)
			{
				return;
			}
			
			looted = true;
			
			if (tapped != null)
			{
				tapped();
			}
			
			Trig trig = GetComponentInChildren<Trig>();
			if (trig != null)
			{
				Destroy(trig.gameObject);
			}
			
			doOpen();
			
			gameObject.SetActive(showUsed);
			Utils.ApplyNavArea(GetBounds(), true, 0);
		}
	}
	
	protected virtual void OnTap(Vector3 point)
    {
		ExploreSManager eManager = (ExploreSManager)Static.instance.sManager;
		eManager.hero.Stay();
		if (eManager.hero.sidekick != null)
		{
			eManager.hero.sidekick.Stay();
		}
		
		if (showUsed)
		{
			isLooted = true;
		}
		else
		{
			DistanceTrigger trigger = gameObject.AddComponent<DistanceTrigger>();
			Hero hero = ((ExploreSManager)Static.instance.sManager).champion;
			// The stop radius is the length of stopBounds, about 1.41 for the default (1,1).
			trigger.distance = stopBounds.magnitude;
			trigger.walker = hero.transform;
			trigger.walkerInRadius = doUse;
			hero.MoveToPoint(transform.position, true, false, true);
		}
	}
	
	private void doUse()
	{
		Hero hero = ((ExploreSManager)Static.instance.sManager).champion;
		hero.Stay();
		hero.CheckAnimDirection(GetBounds().center);
		hero.changeAnim(Mover.anim.hit);
		
		// Run by the scene manager: looting may hide this object, which would end a routine of its
		// own before the hero is returned to stay.
		Static.instance.sManager.StartCoroutine(castRoutine(hero));
	}
	
	private IEnumerator castRoutine(Hero mover)
	{
		Trig trig = GetComponentInChildren<Trig>();
		if (trig != null)
		{
			Destroy(trig.gameObject);
		}
		
		yield return new WaitForSeconds(0.6f);
		if (!showUsed)
		{
			// With no Animator the loot is taken right away. Otherwise only the collect clip is
			// started here, and this routine does not set isLooted.
			Animator anim = gameObject.GetComponent<Animator>();
			if (anim == null)
			{
				isLooted = true;
			}
			else
			{
				anim.Play("collect");
			}
		}
		else
		{
			isLooted = true;
		}
		yield return new WaitForSeconds(0.4f);
		if (!mover.moved)
		{	
			mover.changeAnim(Mover.anim.stay);
		}
	}
	
	public virtual void doLoot()
	{
		isLooted = true;
		Static.instance.sManager.SaveGame();
		
		// Nothing is paid for a zero or negative count, or for an object whose exact type is
		// MapEnemy. Keystone and none pay nothing in any case. Either way, the looted state is
		// saved first.
		if (dropCount <= 0 || GetType() == typeof(MapEnemy))
		{
			return;
		}
		
		switch (dropType)
		{
		case Loot.LootType.coin:
			GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Gold);
			Production.AddToPlayer(ResourceType.Gold, dropCount);
			FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Gold], transform.position);
			break;
		case Loot.LootType.emerald:
			GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Gem);
			Production.AddToPlayer(ResourceType.Gem, dropCount);
			FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Gem], transform.position);
			break;
		case Loot.LootType.token:
			// Tokens go straight into the player's resources, with no particles and no Production
			// call.
			PPlayer.resources[ResourceType.Token] += dropCount;
			FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Token], transform.position);
			break;
		case Loot.LootType.stone:
			GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Stone);
			Production.AddToPlayer(ResourceType.Stone, dropCount);
			FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Stone], transform.position);
			break;
		case Loot.LootType.wood:
			GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Wood);
			Production.AddToPlayer(ResourceType.Wood, dropCount);
			FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Wood], transform.position);
			break;
		}
	}
	
	public virtual void doOpen()
	{
		Utils.ApplyNavArea(GetBounds(), true, 0);
	}
	
	public virtual Bounds GetBounds()
	{		
		// Example: stopBounds (2,3) with stopCenter zero at the origin gives center (0,0.5,0) and
		// size (2.1,1,3.1). The box is one unit high with its bottom at the object's height,
		// padded by 0.1 on x and z.
		Vector3 size = new Vector3(stopBounds.x, 1f, stopBounds.y);
		
		Vector3 center = transform.position + new Vector3(stopCenter.x, 0f, stopCenter.y);
		
		center.y += size.y * 0.5f;
		
		size.x += 0.1f;
		size.z += 0.1f;
		
		return new Bounds(center, size);
	}
	
	void Start()
	{
		StartCoroutine(ApplyOnStart());
	}
	
	protected virtual IEnumerator ApplyOnStart()
	{
		// After waiting for the end of the frame, the nav area is set only for objects at height
		// 0, using the current isLooted value.
		yield return new WaitForEndOfFrame();
		if (transform.position.y == 0)
		{
			Utils.ApplyNavArea(GetBounds(), isLooted, 0);
		}
	}
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		
		Bounds bounds = GetBounds();
		
		Gizmos.DrawWireCube(bounds.center, bounds.size);
	}
}
