/*
 * Keeps the starting resource and unit grade tables for a player, plus static helpers that read
 * and update shared progress state held in PPlayer and Production. The helpers check episode
 * progress, decide whether spells or units can be upgraded, and record exploration victories. They
 * also keep a 22-slot PvP list in which an elo below zero marks a ground slot that expires on a
 * timer and pays a daily bonus. Any other slot is a rated opponent, and checkEnemyList keeps up to
 * three of those filled or requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class Player : MonoBehaviour {
	/// <summary>
	/// Interval added to Production.currentTimestamp for the ground expiry stamp under looseStamp;
	/// checkEnemyList moves that stamp forward by this amount for each ground slot it removes.
	/// </summary>
	public const int deIslingTime = 21600;
	public const int TDWaitTime = 1800;
	
	public Dictionary<ResourceType,int> resources = new Dictionary<ResourceType,int>();
	public Dictionary<ID,int> unitGrades = new Dictionary<ID,int>();
	
	public PLab labs;
	public PMageTower mageTowers;
	public PCastle castles;
	
	public int[] availableSpells = new int[6];
	
	public SpellDataOLD spellTypes;
	
	public string defaultProfile;
	
	public int spawnedBarracks;
	
	[NonSerialized]
	public Vector2 unlockWait;
	
	public string lastExploreScene = "NewCity";
	public int lastBattleID = -1;
	
	/// <summary>
	/// Add throws on a duplicate key, so this seeding relies on Awake running once on a fresh
	/// instance; -1 marks an empty spell slot.
	/// </summary>
	void Awake(){
		resources.Add(ResourceType.Wood,0);
		resources.Add(ResourceType.Stone,0);
		resources.Add(ResourceType.Iron,0);
		resources.Add(ResourceType.Gold,0);
		resources.Add(ResourceType.Gem,0);
		resources.Add(ResourceType.Token,0);
		
		availableSpells[0] = -1;
		availableSpells[1] = -1;
		availableSpells[2] = -1;
		availableSpells[3] = -1;
		availableSpells[4] = -1;
		availableSpells[5] = -1;
		
		unitGrades[ID.Swordman]   = 1;
		unitGrades[ID.Crossbow]   = 1;
		unitGrades[ID.Ironclad]   = 1;
		unitGrades[ID.Mage]       = 1;
	}

	/// <summary>
	/// These keys are set on the shared PPlayer tables, not on this instance's resources, so loaded
	/// data without ratings still gets zero.
	/// </summary>
	void Start() {
		if(!PPlayer.resources.ContainsKey(ResourceType.RatingTD))
			PPlayer.resources[ResourceType.RatingTD] = 0;
		if(!PPlayer.resources.ContainsKey(ResourceType.RatingPvP))
			PPlayer.resources[ResourceType.RatingPvP] = 0;
	}
	
	
	public static string pvpStamp  = "nextPvP";
	public static string looseStamp = "groundLoose";
	public static string landBonusStamp = "groundBonus";
	
	/// <summary>
	/// Only a WiFi connection counts; a cellular connection returns false.
	/// </summary>
	public static bool NetworkIsAvailable(){
	    return iPhoneSettings.internetReachability == iPhoneNetworkReachability.ReachableViaWiFiNetwork;
	}
	
	public static bool SpellIsAvailable(CitySpellData spell) {
		return spell.levelReq[0] <= Production.mageTower.level;
	}
	
	
	/// <summary>
	/// ep.x is the map and ep.y the level. With stored progress 5 for map 2, (2,3) gives true and
	/// (2,6) gives false; a map with no entry gives false.
	/// </summary>
	public static bool checkProgress(Vector2 ep){
		int mapNum = (int)ep.x;
		return PPlayer.episodeProgress.ContainsKey(mapNum) && !(PPlayer.episodeProgress[mapNum] < (int)ep.y);
	}
	
	/// <summary>
	/// Compares map first, then level: prog (2,9) against ep (3,0) is false, and (3,0) against
	/// (3,0) is true.
	/// </summary>
	public static bool checkProgress(Vector2 ep, Vector2 prog){
		return (prog.x > ep.x || (prog.x == ep.x && prog.y >= ep.y));
	}
	
	public static bool combatTutorialComplete{	get{ return !(PPlayer.episodeProgress[0]==0);}}
	public static bool cityTutorialComplete	{
		get{ return PPlayer.tutorialComplete.ContainsKey(TutorialLines.usePortal) && PPlayer.tutorialComplete[TutorialLines.usePortal];}
	}
	public static bool defTutorialComplete	{
		get{ return PPlayer.tutorialComplete.ContainsKey(TutorialLines.defTutor) && PPlayer.tutorialComplete[TutorialLines.defTutor];}
	}
	
	/// <summary>
	/// The result moves only to keys at or above the current one with positive progress, so
	/// whatever the enumeration order, it ends on the highest map that has progress. It returns
	/// zero when no map has any.
	/// </summary>
	public static Vector2 lastCompleteMap {
		get {
			Vector2 result = Vector2.zero;
			foreach(KeyValuePair<int,int> ep in PPlayer.episodeProgress) {
				if(ep.Key >= result.x && ep.Value > 0)
					result = new Vector2(ep.Key,ep.Value);
			}
			return result;
		}
	}
	
	/// <summary>
	/// If the last map's progress has reached its path node count, the next episode opens. For
	/// example, (1,4) with four nodes gives 2, capped at the last episode index.
	/// </summary>
	public static int unlockedEpisode {
		get {
			Vector2 le = lastCompleteMap;
			int mapNum = (int)le.x;
			if((int)le.y >= Static.instance.story.episodes[mapNum].pathNodes.Count)
				mapNum++;
			return Mathf.Min(mapNum,Static.instance.story.episodes.Count - 1);
		}
	}
	
	
	/// <summary>
	/// Reads the mage tower's spell list, not this instance's availableSpells field.
	/// </summary>
	public bool HasThisSpell(int spellID) {
		for (int i=0;i<Production.mageTower.availableSpells.Length;i++) {
			if (spellID==Production.mageTower.availableSpells[i]) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Counts the thresholds in the first MageTowerData entry that the tower level meets: with
	/// thresholds [1,3,5] and level 4, the result is 2.
	/// </summary>
	public static int spellSlots {
		get {
			int result = 0;
			if(Production.mageTower != null) {
				List<MageTowerData> mageTowerData = Item.GetAll<MageTowerData>();
				for (int i=0;i<mageTowerData[0].numSlots.Count;i++) {
					if (Production.mageTower.level >= mageTowerData[0].numSlots[i]) result++;
				}
			}
			return result;
		}
	}
	
	/// <summary>
	/// Only the first spellSlots entries are checked, and only positive IDs count as filled.
	/// </summary>
	public static int availableSpellsCount {
		get {
			int result = 0;
			if(Production.mageTower != null) {
				for (int i=0;i<spellSlots;i++) {
					if (Production.mageTower.availableSpells[i] > 0) result++;
				}
			}
			return result;
		}
	}
	
	/// <summary>
	/// levelReq is indexed by the spell's current level, so each entry is the tower level needed
	/// for the next upgrade.
	/// </summary>
	public static bool canGradeSpells {
		get {
			if (Production.mageTower == null || Production.mageTowerIsBusy)
				return false;
			List<CitySpellData> spells = Item.GetAll<CitySpellData>();
			foreach(CitySpellData sp in spells) {
				int lvl = PPlayer.getLevel(sp.ID);
				if (lvl < sp.maxLevel && sp.levelReq[lvl] <= Production.mageTower.level)
					return true;
			}
			return false;
		}
	}

	public int availableHeroesCount {
		get {
			return PItem.GetAll<PHeroCamp>().Count;
		}
	}

	/// <summary>
	/// Units whose appear point is not yet reached are skipped before their lab requirement is
	/// checked.
	/// </summary>
	public static bool canGradeUnits {
		get {
			if(Production.labs == null || Production.labIsBusy)
				return false;
			List<CityMeleeData> units = Item.GetAll<CityMeleeData>();
			foreach(CityMeleeData u in units) {
				if (!checkProgress(u.appear)) continue;
				int lvl = PPlayer.getLevel(u.ID);
				if (lvl < u.maxLevel && u.levelReq[lvl] <= Production.labs.level)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Progress moves only when the finished level is at or beyond the stored value, so replaying
	/// an earlier level changes nothing.
	/// </summary>
	public static void GainProgress(int currentEpisode, int currentLevel) {
		if (currentLevel >= PPlayer.episodeProgress[currentEpisode])
			PPlayer.episodeProgress[currentEpisode]++;
	}

	
	#region Unlock Timers
	/// <summary>
	/// A non-negative unlockWait.y sets a 7200 wait and a negative one a 1800 wait; unlockWait is
	/// then cleared.
	/// </summary>
	public void unlockEpisode() {
		if(unlockWait.y>=0)	PPlayer.scenariosUnlock[ExploreSManager.getScenID(unlockWait)] = Production.currentTimestamp + 7200d;
		else PPlayer.scenariosUnlock[ExploreSManager.getScenID(unlockWait)] = Production.currentTimestamp + 1800d;
		GUIManager.instance.ShowEpisodeMap();
		unlockWait = Vector2.zero;
	}
	#endregion
	
	#region Exploration
	/// <summary>
	/// A final battle advances progress and deletes the saved scenario and its unlock stamp. Any
	/// other win only marks enemy lastBattleID as beaten in the scenario.
	/// </summary>
	public void ApplyVictory() {
		string scenID = ExploreSManager.getScenID(ExploreSManager.currentEpisode, ExploreSManager.currentLevel);
		if( lastBattleID < 0 || !PPlayer.savedScenarios.ContainsKey(scenID) || !(PPlayer.savedScenarios[scenID] is PExploreScenario))
			return;
		
		if(BattleSManager.finalBattle) {
			if(ExploreSManager.currentLevel >= 0) GainProgress(ExploreSManager.currentEpisode,ExploreSManager.currentLevel);
			PPlayer.savedScenarios.Remove(scenID);
			PPlayer.scenariosUnlock.Remove(scenID);
		} else {
			PExploreScenario curScen = PPlayer.savedScenarios[scenID] as PExploreScenario;
			if (lastBattleID < curScen.enemies.Count)
				curScen.enemies[lastBattleID] = true;
		}
	}
	#endregion
	
	#region PVP
	
	/// <summary>
	/// Logistic curve with base 10 and a scale of 500 rating points. Equal ratings give 0.5, and an
	/// enemy 500 points higher gives 1/11, about 0.09.
	/// </summary>
	public static float winProb(int enemyElo, int playerElo = -1) {
		if(playerElo < 0) playerElo = PPlayer.resources[ResourceType.RatingPvP];
		return 1f / (1f + Mathf.Exp(Mathf.Log(10f)*(enemyElo - playerElo)*0.002f));
	}
	
	/// <summary>
	/// With prob 0.83 and player rating 1000: log10(1/0.83 - 1) is about -0.689, times 500 is -344,
	/// so the result is 656.
	/// </summary>
	public static int getEnemyElo(float prob, int playerElo = -1) {
		if(playerElo < 0) playerElo = PPlayer.resources[ResourceType.RatingPvP];
		// Inverse of winProb: a win probability in (0,1) gives the matching rating, floored at 0.
		int rating = Mathf.RoundToInt(500f * Mathf.Log10(1f/prob - 1f) + playerElo);
		return Mathf.Max(rating,0);
	}
	
	/// <summary>
	/// The first access seeds the stamp one interval ahead, which already passes the check. The
	/// result is true while the stamp is at most one interval in the future.
	/// </summary>
	public static bool TDAvaliable {
		get {
			if(!defTutorialComplete) return false;
			if(!PPlayer.scenariosUnlock.ContainsKey(looseStamp))
				PPlayer.scenariosUnlock[looseStamp] = Production.currentTimestamp + deIslingTime;
			return PPlayer.scenariosUnlock[looseStamp] <= Production.currentTimestamp + deIslingTime;
		}
	}
	
	/// <summary>
	/// Returns the highest-index ground slot, or -1.
	/// </summary>
	public static int getMapTD() {
		if(!TDAvaliable) return -1;
		int result = -1;
		for(int i = 0; i < PPlayer.pvpEnemies.Length; i++) {
			if (PPlayer.pvpEnemies[i] != null && PPlayer.pvpEnemies[i].elo < 0)
				result = i;
		}
		return result;
	}
	
	public static void checkEnemyList() {
		// A missing or short array is replaced with an empty one of 22 slots, so earlier entries
		// are discarded.
		if(PPlayer.pvpEnemies == null || PPlayer.pvpEnemies.Length < 22)
			PPlayer.pvpEnemies = new PvpInfo[22];
		
		if(!PPlayer.resources.ContainsKey(ResourceType.RatingPvP))
			PPlayer.resources[ResourceType.RatingPvP] = 0;
		
		List<int> tds = new List<int>();
		for(int i = 0; i < PPlayer.pvpEnemies.Length; i++) {
			if (PPlayer.pvpEnemies[i] != null && PPlayer.pvpEnemies[i].elo < 0)
				tds.Add(i);
		}
		
		if(tds.Count > 0) {
			// The expiry stamp is reset while the defence tutorial is unfinished, so ground cannot
			// expire before it ends.
			if(!PPlayer.scenariosUnlock.ContainsKey(looseStamp) || !PPlayer.tutorialComplete[TutorialLines.defTutor])
				PPlayer.scenariosUnlock[looseStamp] = Production.currentTimestamp + deIslingTime;
		}
		//start from the end
		tds.Reverse();
		
		//Kill old TD
		while(tds.Count > 0 && PPlayer.scenariosUnlock[looseStamp] <= Production.currentTimestamp) {
			// Ground slots are removed from the highest index down. With a stamp 7000 behind now,
			// one slot goes and the stamp moves to now plus 14600, which ends the loop.
			PPlayer.pvpEnemies[tds[0]] = null;
			tds.RemoveAt(0);
			PPlayer.scenariosUnlock[looseStamp] += deIslingTime;
		}
		
		List<int> emptyPVPs = new List<int>();
		int stepped = 0;
		// Collects at most three empty slots and keeps rated opponents only while empty plus kept
		// stays under three; extra opponents are cleared.
		for(int i = 0; i < PPlayer.pvpEnemies.Length; i++) {
			if(PPlayer.pvpEnemies[i] == null && emptyPVPs.Count < 3)
				emptyPVPs.Add(i);
			else if (PPlayer.pvpEnemies[i] != null && PPlayer.pvpEnemies[i].elo >= 0) {
				if(emptyPVPs.Count + stepped < 3)
					stepped++;
				else
					PPlayer.pvpEnemies[i] = null;
			}
		}
		
		while(stepped < 3 && emptyPVPs.Count > 0) {
			// Slot index sets the target strength: slot 0 asks for an 83% win chance, slot 1 for 80%,
			// dropping 3 per slot, and the result arrives later through enemyGetter into that same slot.
			Static.instance.StartCoroutine(DataTransfer.GetEnemyInfo(getEnemyElo((83 - emptyPVPs[0]*3) / 100f,-1),emptyPVPs[0],enemyGetter));
			emptyPVPs.RemoveAt(0);
			stepped++;
		}
	}
	
	/// <summary>
	/// Callback for GetEnemyInfo; it fills the requested slot even if the list changed meanwhile.
	/// </summary>
	private static void enemyGetter(PvpInfo info, int slot) {
		PPlayer.pvpEnemies[slot] = info;
		if(GUIManager.inPVPMenu)
			GUIManager.instance.RefreshPVPLabels();
	}
	
	/// <summary>
	/// Next 4:00 local time: at 22:15:30, seconds and minutes are removed and 6 hours added. This
	/// relies on the timestamp being in seconds.
	/// </summary>
	private static double nextBonus {
		get {
			DateTime cur = DateTime.Now;
			if(cur.Hour < 4)
				return Production.currentTimestamp - cur.Second - cur.Minute*60 + (4 - cur.Hour)*3600;
			return Production.currentTimestamp - cur.Second - cur.Minute*60 + (28 - cur.Hour)*3600;
		}
	}
	
	/// <summary>
	/// The first call only seeds the stamp and returns false. Later calls are true once the stamp
	/// has passed and any ground slot exists.
	/// </summary>
	public static bool pvpBonusReady {
		get {
			if(!PPlayer.scenariosUnlock.ContainsKey(landBonusStamp))
				PPlayer.scenariosUnlock[landBonusStamp] = nextBonus;
			else if(PPlayer.scenariosUnlock[landBonusStamp] <= Production.currentTimestamp && PPlayer.pvpEnemies != null) {
				for(int i = 0; i < PPlayer.pvpEnemies.Length; i++) {
					if (PPlayer.pvpEnemies[i] != null && PPlayer.pvpEnemies[i].elo < 0)
						return true;
				}
			}
			return false;
		}
	}
	
	public static EnumDictionary countPVPBonus() {
		int rewGold = 0;
		int rewGem = 0;
		int bonusGems = 0;
		for(int i = 0; i < PPlayer.pvpEnemies.Length; i++) {
			if(PPlayer.pvpEnemies[i] == null || PPlayer.pvpEnemies[i].elo >= 0)
				continue;//actual ground
			// For ground in slots 2 and 7: bonusGems becomes 1, then 1+max(1,2)=3; gold is 11 plus
			// 58, times 4 later gives 276.
			bonusGems = 1 + Mathf.Max(bonusGems, i/3);
			if (i >= 20) rewGem += 1;
			else rewGold += (int)(3*(1f + Mathf.Sqrt(i)*i));
		}
		EnumDictionary res = new EnumDictionary();
		if(rewGold > 0)
			res[ResourceType.Gold] = rewGold*4;
		if(bonusGems > 0)
			res[ResourceType.Gem] = bonusGems;
		return res;
	}
	
	/// <summary>
	/// Visuals appear only when the building with data ID 127 exists, offset by (2,0,2) from it.
	/// Particles are spawned only for types up to Gem. The bonus stamp resets even when the bonus
	/// is empty.
	/// </summary>
	public static void collectPVPBonus() {
		// no land to collect
		if(!pvpBonusReady)
			return;
		if(!PPlayer.resources.ContainsKey(ResourceType.Essence))
			PPlayer.resources[ResourceType.Essence] = 0;
		if(!PPlayer.resources.ContainsKey(ResourceType.Shard))
			PPlayer.resources[ResourceType.Shard] = 0;
		//count
		EnumDictionary pvpBonus = countPVPBonus();
		if(pvpBonus.Count != 0) {
			//add bonus
			//fetch hall or create vector
			PBuilding hall = PItem.GetAll<PBuilding>().Find(x=>x.data.getID()==127);
			bool hasHall = !(hall == null);
			
			Vector3 whereSpawn = new Vector3(2,0,2);
			if (hasHall)
				whereSpawn += hall.pos;
			
			//cash bonus and particles
			foreach(var entryBonus in pvpBonus) {
				ResourceType resT = entryBonus.Key;
				Production.AddToPlayer(resT,entryBonus.Value);
				if(hasHall){
					if (resT <= ResourceType.Gem)
						GUIManager.instance.SpawnResourceParticles(whereSpawn, entryBonus.Value, resT, false);
					FloatingGUI.instance.ShowNumber(entryBonus.Value,GUIManager.resourceColors[resT],whereSpawn);
				}
			}
		}
		//set time to next bonus
		PPlayer.scenariosUnlock[landBonusStamp] = nextBonus;
		GUIManager.instance.RefreshBuildingMenu();
	}
	#endregion
}
