/*
 * Prepares the attackers under this object for a battle. It sets their team, their loot type and
 * amount, and whether they guard the child building or roam. randomiseUnits also snaps this object
 * to a half-unit grid and shuffles the attackers among their own positions, while groundUnits
 * keeps the positions as they are. At runtime the component removes itself in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitRoll : MonoBehaviour {

	public int patrolDistance = 5,scentDistance = 8;
	public UnitTeam joinSide = UnitTeam.Defenders;
	
	void Start(){
		Destroy (this);
	}
	
	/// <summary>
	/// Strips any earlier Floating prefix, then marks any attacker with a nonzero local height and
	/// drops it to y = 0. Its x and z are also moved back by 0.6365 per unit of height, so y = 1
	/// takes 0.6365 off both. Returns true if any attacker was found floating.
	/// </summary>
	public static bool checkFloating (Attacker[] list){
		bool hasErrors = false;
		foreach (Attacker a in list){
			if(a.name.IndexOf("Floating ") >= 0){
				a.name = a.name.Replace ("Floating ","");
			}
			if(a.transform.localPosition.y != 0){
				Debug.LogError ("Alert! Detected a floating "+a.name+"!");
				a.name = "Floating "+a.name;
				float offset = a.transform.localPosition.y * 0.6365f;
				a.transform.localPosition = new Vector3(a.transform.localPosition.x - offset,0,a.transform.localPosition.z - offset);
				hasErrors = true;
			}
		}
		return hasErrors;
	}
	
	public void randomiseUnits(){
		BattleBuilding b = transform.GetComponentInChildren<BattleBuilding>();
		if(b != null){
			b.transform.localPosition = Vector3.zero;
			// Rounds x and z to the nearest 0.5 (3.3 becomes 3.5) and sets y to zero.
			transform.position = new Vector3(0.5f*Mathf.Round (transform.position.x*2),0,0.5f*Mathf.Round (transform.position.z*2));
			b.team = joinSide;
		}
		var list = transform.GetComponentsInChildren<Attacker>();
		// If any unit was floating, its position has just been corrected and no shuffling happens
		// in this call.
		if(checkFloating (list)) return;
		
		// Each attacker draws a random remaining slot, which is then removed. The result is a
		// permutation of the original positions, with up to 0.01 of jitter in x and z.
		List<Vector3> points = new List<Vector3>();
		foreach(Attacker a in list) points.Add (a.transform.localPosition);
		foreach(Attacker a in list){
			if(a.data == null) a.Deserialize ();
			// Orcs and shamans carry 10 gold, goblins 5 gold and trolls 5 stone; any other unit
			// keeps its existing loot.
			if(a.data.ID == (int)ID.GoblinMelee || a.data.ID == (int)ID.GoblinRanged || a.data.ID == (int)ID.Orc || a.data.ID == (int)ID.Shaman){
				a.resourceType = ResourceType.Gold;
				if(a.data.ID == (int)ID.Orc || a.data.ID == (int)ID.Shaman)a.amount = 10; else a.amount = 5;
			}
			else if(a.data.ID == (int)ID.Troll){
				a.resourceType = ResourceType.Stone;
				a.amount = 5;
			}
			var k = UnityEngine.Random.Range(0,points.Count);
			a.team = joinSide;
			a.transform.localPosition = points[k] + new Vector3(-0.01f+0.02f*UnityEngine.Random.value,0,-0.01f+0.02f*UnityEngine.Random.value);
			// With a building present, attackers defend it within patrolDistance; otherwise they
			// have no defend target and search within scentDistance.
			if(b != null){
				a.defendObject = b.transform;
				a.searchRadius = patrolDistance;
			}
			else{
				a.defendObject = null;
				a.searchRadius = scentDistance;
			}
			points.RemoveAt(k);
		}
	}
	
	public void groundUnits(){
		BattleBuilding b = transform.GetComponentInChildren<BattleBuilding>();
		if(b != null){
			b.team = joinSide;
		}
		var list = transform.GetComponentsInChildren<Attacker>();
		// Unlike randomiseUnits, this method carries on after correcting floating units.
		checkFloating (list);
		foreach(Attacker a in list){
			if(a.data == null) a.Deserialize ();
			if(a.data.ID == (int)ID.GoblinMelee || a.data.ID == (int)ID.GoblinRanged || a.data.ID == (int)ID.Orc || a.data.ID == (int)ID.Shaman){
				a.resourceType = ResourceType.Gold;
				if(a.data.ID == (int)ID.Orc || a.data.ID == (int)ID.Shaman)a.amount = 10; else a.amount = 5;
			}
			else if(a.data.ID == (int)ID.Troll){
				a.resourceType = ResourceType.Stone;
				a.amount = 5;
			}
			a.team = joinSide;
			if(b != null){
				a.defendObject = b.transform;
				a.searchRadius = patrolDistance;
			}
			else{
				a.defendObject = null;
				a.searchRadius = scentDistance;
			}
		}
	}
}
