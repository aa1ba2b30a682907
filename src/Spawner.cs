/*
 * Places what the player has picked in battle at the clicked spot. SetSpawnProp stores a spawn
 * type and id, and shows the highlight area for water placements. OnClick, hooked to the camera in
 * Start, raycasts the cursor against ground and water, then calls the matching spawn method or
 * shows a wrong-place message. Barracks, hero camps and bridges become ice-island boats on water
 * and then clear the spawn type. Spells go on ground and leave it set. Spells and bridges charge
 * mana that rises with each cast.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Spawner : MonoBehaviour {
	private BattleUManager uManager;
	private SpawnType spawnType;
	private int spawnId;

	public delegate void BarracksSpawn();
	public static BarracksSpawn onBarracksSpawn;

	private LayerMask spawnMask;

	void Start(){
		uManager = Static.instance.uManager as BattleUManager;
		spawnMask |= LayersManager.groundMask;
		spawnMask |= LayersManager.waterMask;
		// This replaces whatever preClick handler the camera had, so only one spawner receives
		// clicks. It is set in Start: the camera clears its handlers when the level has loaded,
		// after the scene's Awakes.
		Static.instance.MainCamera.preClick = OnClick;
	}

	void OnClick(){
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		// The hit is only read when a collider was struck, and with spawnType None a click does
		// nothing.
		Physics.Raycast(ray, out hit, 500, spawnMask);
		if(spawnType == SpawnType.Magic){
			if(hit.collider && LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.groundMask))
				SpawnSpell(hit.point);
			else
				TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
		}else if(spawnType == SpawnType.Barracks){
			if(hit.collider && LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.waterMask))
				SpawnBarrack(hit.point);
			else
				TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
		}else if(spawnType == SpawnType.Hero){
			if(hit.collider && LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.waterMask))
				SpawnHero(hit.point);
			else
				TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
		}else if(spawnType == SpawnType.Bridge){
			if(hit.collider && LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.waterMask))
				SpawnBridge(hit.point);	
			else
				TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
		}
	}

	void SpawnBarrack(Vector3 coords){
		List<PBarrack> usersBarracks = PItem.GetAll<PBarrack>();
		// Here spawnId is an index into the player's barracks, not an item ID, and an index past
		// the end is ignored.
		if(spawnId >= usersBarracks.Count)
			return;

		PBarrack barrack = usersBarracks[spawnId];
		GameObject boat = null;
		// The boat is the prefab of the first size-4 ice island, and without one nothing spawns.
		IslandData location = Item.GetAll<IslandData>().Find(x => x.size == 4 && x.type == IslandData.TileType.Ice);
		if(location == null)
			return;
		boat = Instantiate(location.prefab) as GameObject;
		boat.transform.position = coords;
		Boat boatScript = boat.AddComponent<Boat>();
		boatScript.barrack = barrack;
		boatScript.size = 4.2f;
		HighlightArea.instance.Hide();
		if(onBarracksSpawn != null)
			onBarracksSpawn();
		// Resetting the type makes later clicks do nothing until SetSpawnProp is called again.
		spawnType = SpawnType.None;
	}

	void SpawnSpell(Vector3 coords){
		CitySpellData spellData = Item.GetAll<CitySpellData>().Find(x => x.ID == spawnId);
		// Here spawnId is a spell ID. Its position in the mage tower's availableSpells also
		// indexes spellSpawnCount, so a spell the tower lacks is refused.
		int availSpellId = System.Array.IndexOf(Production.mageTower.availableSpells, spawnId);
		if(spellData == null || availSpellId < 0)
			return;
		int level = PPlayer.getLevel(spellData.ID);
		// Cost grows by delta for each earlier cast: with manaReq 10, delta 5 and two casts so
		// far, this one costs 20.
		int manaReq = spellData.spell.manaReq + uManager.spellSpawnCount[availSpellId]*spellData.spell.delta;
		if(uManager.mana < manaReq)
			GUIManager.instance.NoManaMessage();
		else{
			// spawnType stays Magic, so the player can keep casting with further clicks.
			Spell spell = uManager.spawn(spellData.spell, level, false, true) as Spell;
			uManager.spellSpawnCount[availSpellId]++;
			uManager.mana -= manaReq;
			spell.transform.position = coords;
		}
	}

	void SpawnHero(Vector3 coords){
		List<PHeroCamp> heroCamps = PItem.GetAll<PHeroCamp>();
		if(spawnId >= heroCamps.Count)
			return;

		PHeroCamp hCamp = heroCamps[spawnId];
		IslandData location = Item.GetAll<IslandData>().Find(x => x.size == 2 && x.type == IslandData.TileType.Ice);
		if(location == null)
			return;
		GameObject boat = Instantiate(location.prefab) as GameObject;
		boat.transform.position = coords;
		Boat boatScript = boat.AddComponent<Boat>();
		// A hero camp goes into the same barrack field as a barracks, but on a size-2 island.
		boatScript.barrack = hCamp;
		boatScript.size = 2.2f;
		HighlightArea.instance.Hide();
		if(onBarracksSpawn != null)
			onBarracksSpawn();
		spawnType = SpawnType.None;
	}

	void SpawnBridge(Vector3 coords){
		CitySpellData spellData = Item.GetAll<CitySpellData>().Find(x => x.ID == spawnId);
		int availSpellId = System.Array.IndexOf(Production.mageTower.availableSpells, spawnId);
		if(spellData == null || availSpellId < 0)
			return;
		int level = PPlayer.getLevel(spellData.ID);
		int manaReq = spellData.spell.manaReq + uManager.spellSpawnCount[availSpellId]*spellData.spell.delta;
		if(uManager.mana < manaReq)
			GUIManager.instance.NoManaMessage();
		else{
			IslandData location = Item.GetAll<IslandData>().Find(x => x.size == 1 && x.type == IslandData.TileType.Ice);
			// Mana is only deducted after the island is found, so a missing prefab costs nothing.
			// Bridges share the spell counter, which raises the price of the next bridge.
			if(location == null)
				return;
			GameObject boat = Instantiate(location.prefab) as GameObject;
			boat.transform.position = coords;
			Boat boatScript = boat.AddComponent<Boat>();
			boatScript.size = 1.2f;
			boatScript.withSphere = false;
			HighlightArea.instance.Hide();
			if(onBarracksSpawn != null)
				onBarracksSpawn();
			spawnType = SpawnType.None;
			uManager.spellSpawnCount[availSpellId]++;
			uManager.mana -= manaReq;
		}
	}

	void OnTap(Vector3 coords){

	}

	public void SetSpawnProp(SpawnType type, int id){
		this.spawnType = type;
		this.spawnId = id;
		// Only the water-placed types show the highlight area, and any other type hides it.
		if(spawnType == SpawnType.Barracks || spawnType == SpawnType.Hero || spawnType == SpawnType.Bridge)
			HighlightArea.instance.Show();
		else
			HighlightArea.instance.Hide();
	}

	void OnDestroy(){
		// The delegate is static and outlives this object, so every subscriber is dropped when the
		// spawner is destroyed.
		onBarracksSpawn = null;
	}
}
