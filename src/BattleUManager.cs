/*
 * Runs the battle scene's units. It picks the component for each spawned unit by its data type and
 * hooks each damage dealer's hit-points-ran-out event to one handler, where each death is settled.
 * That handler pays out loot carried by defending attackers, respawns attacking heroes and counts
 * attacking losses in victims. It also fires OnAllDie when a side is wiped out, makes attackers
 * retarget after a wall falls, and turns other defender deaths into mana and hero experience.
 * resourcesLoot only holds the keys Init adds in Awake, and the handler increments those keys in
 * place.
 */
using System.Collections.Generic;

using UnityEngine;

public class BattleUManager : UnitManager {
    /// <summary>
    /// Called with true when no non-wall defender is left, and with false when no attacker is left
    /// on the field and no barrack stack has units.
    /// </summary>
    public delegate void AllDieHandler(bool enemiesDied);

    public delegate void ManaEventHandler(int count);

    public AllDieHandler OnAllDie;
    public ManaEventHandler onManaChanged;
    public UnitStatOverride overrides;
    /// <summary>
    /// One slot per spell the mage tower offers; it stays null when there is no mage tower.
    /// </summary>
    public int[] spellSpawnCount;

    /// <summary>
    /// Keyed by the persistent id of attacking heroes and unit stacks. A stack gets one added per
    /// death, while a hero is set to 0.
    /// </summary>
    public Dictionary<int, int> victims = new Dictionary<int, int>();

    /// <summary>
    /// This battle's loot per resource; its keys come from the player's resources in Init.
    /// </summary>
    public Dictionary<ResourceType, int> resourcesLoot = new Dictionary<ResourceType, int>();
    public int enemyLevel = -1; // -1 default level, -2 for the difficulty of current level(episode+1)

    private int _mana;

    public int mana {
        get { return _mana; }
        set {
            // Listeners are told on every assignment, even when the value does not change.
            _mana = value;

            if (onManaChanged != null)
                onManaChanged(_mana);
        }
    }

    /// <summary>
    /// Room taken by the player's barrack units on the field, by their hire room.
    /// </summary>
    public int barrackPopulation {
        get {
            int room = 0;
            foreach (Unit unit in units) {
                // Destroyed units test false through Unity's object bool and are skipped; only
                // units backed by a stack add their room.
                if (unit && unit.pData is PUnitStack)
                    room += (unit.data as MeleeData).hireRoom;
            }
            return room;
        }
    }

    /// <summary>
    /// Room that the player's built barracks hold; boats land no more barrack units than that.
    /// </summary>
    public int maxBarrackPopulation {
        get {
            int room = 0;
            foreach (PBarrack barrack in PItem.GetAll<PBarrack>()) {
                // A barrack at level 0 adds nothing.
                if (barrack.level > 0)
                    room += Production.GetBarrackCapacity(barrack);
            }
            return room;
        }
    }

    public void Init() {
        // Dictionary.Add throws on a key that is already present, so Init can run only once per
        // manager.
        foreach (var resource in PPlayer.resources)
            resourcesLoot.Add(resource.Key, 0);

        if (Production.mageTower != null)
            spellSpawnCount = new int[Production.mageTower.availableSpells.Length];
    }

    public override void Awake() {
        base.Awake();

        Init();

        if (overrides != null)
            overrides.init();

        // For -2, unlocked episode 2 and 3 tokens give min(8, 2 + 1 + 3) = 6. Any other value is
        // kept as it was set.
        if (enemyLevel == -1) {
            enemyLevel = Player.unlockedEpisode + 1;
        }
        else if (enemyLevel == -2) {
            enemyLevel = Mathf.Min(8, Player.unlockedEpisode + 1 + PPlayer.resources[ResourceType.Token]);
        }
        foreach (Unit unit in units) {
            var d = unit as DamageDealer;

            if (d != null) {
                d.onHpRanOut += onHpRanOutHandler;

                // Only defending soldiers are leveled, capped by their data's maxLevel: enemyLevel
                // 6 with maxLevel 4 gives level 4. A negative level left over skips this step.
                if (enemyLevel >= 0 && d.team == UnitTeam.Defenders && d.data.group == UnitGroup.Soldier)
                    d.level = Mathf.Min(enemyLevel, d.data.maxLevel);
            }

            // The data swap comes after the event hookup and the leveling, and is keyed by the
            // unit's original data id.
            if (overrides != null && overrides.takeOver.ContainsKey((ID)unit.data.getID()))
                unit.data = overrides.takeOver[(ID)unit.data.getID()] as UnitData;
        }
    }

    public override Unit AttachUnitScript(GameObject entObject, IUnitData entData) {
        Unit unit = entObject.GetComponent<Unit>();

        // An existing Unit component is reused as is. A new one is chosen by the first type test
        // that matches, so the order decides when data passes several tests.
        if (unit == null) {
            var unitData = entData as UnitData;

            if (unitData) {
                if (entData is RangerData)
                    unit = entObject.AddComponent<Archer>();
                else if (entData is MeleeData)
                    unit = entObject.AddComponent<Attacker>();
                else if (entData is WallData)
                    unit = entObject.AddComponent<Wall>();
                else if (entData is TowerData)
                    unit = entObject.AddComponent<Tower>();
                else if (entData is BuildingData) {
                    var bdata = entData as BuildingData;
                    if (bdata.group == UnitGroup.Loot)
                        unit = entObject.AddComponent<LootableBuilding>();
                    else
                        unit = entObject.AddComponent<BattleBuilding>();
                }
                else
                    unit = entObject.AddComponent<DamageDealer>();
            }
            else {
                // Data that is neither unit data nor spell data leaves unit null, and null is
                // returned.
                var spellData = entData as SpellData;
                if (spellData) {
                    if (entData is SpellRangedData)
                        unit = entObject.AddComponent<RangedSpell>();
                    else
                        unit = entObject.AddComponent<Spell>();
                }
            }
        }

        // Every damage dealer, new or reused, gets the death handler.
        var dmgUnit = unit as DamageDealer;

        if (dmgUnit != null) {
            dmgUnit.onHpRanOut += onHpRanOutHandler;
        }

        return unit;
    }

    public override void AttachObjects(Unit unit) {
        var battleBuilding = unit as BattleBuilding;

        if (battleBuilding != null) {
            // The building is reparented under a new copy of the island prefab of matching size;
            // without such an island it is left as it is.
            var island = Item.GetAll<IslandData>().Find(x => x.size == battleBuilding.data.islandSize);

            if (island != null) {
                GameObject obj = Instantiate(island.prefab) as GameObject;
                // Strips Unity's "(Clone)" suffix so the name matches the prefab's.
                obj.name = obj.name.Replace("(Clone)", string.Empty);
                unit.transform.parent = obj.transform;
                // The building's old world position becomes its offset from the island's origin.
                unit.transform.localPosition = unit.transform.position;
            }
        }
    }

    protected void onHpRanOutHandler(DamageDealer unit) {
        // The handler detaches itself from the unit before doing anything else.
        unit.onHpRanOut -= new DamageDealer.DamageDealerEventHandler(onHpRanOutHandler);
        // A defending attacker that carries resources hands them straight to the player and adds
        // them to this battle's tally.
        if (unit.team == UnitTeam.Defenders && unit as Attacker) {
            var attacker = unit as Attacker;
            if (attacker.resourceType != ResourceType.NoType && attacker.amount > 0) {
                Production.AddToPlayer(attacker.resourceType, attacker.amount);
                resourcesLoot[attacker.resourceType] += attacker.amount;
                GUIManager.instance.UpdateLoot();
                GUIManager.instance.SpawnResourceParticles(attacker.transform.position, attacker.amount, attacker.resourceType);
            }
        }

        // A fallen attacking hero is respawned, and its victims entry is set to 0.
        if (unit.pData is PHero && unit.team == UnitTeam.Attackers) {
            Production.instance.HeroRespawn(unit.pData as PHero);
            victims[unit.pData.id] = 0;
        }

        kill(unit);//if not killed in AnimatorEvents!!!

        // Each fallen attacking stack unit lowers the stack by one and adds one to its victims
        // count. Two deaths from a stack of 5 leave amount 3 and victims 2.
        var pStack = unit.pData as PUnitStack;
        if (pStack != null && unit.team == UnitTeam.Attackers) {
            pStack.amount--;

            if (!victims.ContainsKey(pStack.id))
                victims[pStack.id] = 0;
            victims[pStack.id]++;


            // The attackers lose only when no barrack stack has units left and
            // GetEnemies(Defenders) is empty; that call lists the attacking non-wall damage
            // dealers. Otherwise handling goes on below.
            if (PItem.GetAll<PBarrack>().FindAll(barrack => barrack.units.FindAll(stack => stack.amount > 0).Count != 0).Count == 0) // if the player has no units left in barracks
                if (GetEnemies(UnitTeam.Defenders).Count == 0) {
                    if (OnAllDie != null)
                        OnAllDie(false);
                    return;
                }
        }
        else if (GetEnemies(UnitTeam.Attackers).Count == 0) {
            if (OnAllDie != null)
                OnAllDie(true);
            return;
        }

        // When a wall falls, every attacker on the other side whose target is a wall searches for
        // a new target.
        if (unit.data as WallData) {
            var atts = GetEnemies(unit.team).FindAll(x => x as Attacker).ConvertAll(x => (Attacker) x);

            foreach (Attacker att in atts) {
                if (att.target as Wall) {
                    att.SearchTarget();
                }
            }
        }
        else {
            if (unit.team == UnitTeam.Defenders) {
                // A building yields 3 mana, and any other defender yields 1.
                int manafactor = unit.data as BuildingData ? 3 : 1;
                mana += manafactor;
                GUIManager.instance.SpawnManaParticle(unit.transform.position, manafactor);

                var heroes = GetEnemies(UnitTeam.Defenders).FindAll(x => x.pData is PHero);

                if (heroes.Count > 0) {
                    // Each attacking hero gets the whole share, at least 1. An expDrop of 6 with
                    // two heroes gives round(3) = 3 to each.
                    int expFactor = Mathf.Max(1, Mathf.RoundToInt(expDrop(unit) / heroes.Count));
                    foreach (DamageDealer hero in heroes) {
                        Debug.Log(hero.data.ID);
                    }

                    foreach (DamageDealer hero in heroes) {
                        var heroP = hero.pData as PHero;
                        heroP.curExp += expFactor;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A building gives a flat 3 and any other non-melee unit gives 1. Melee units scale with the
    /// stats at their idx: maxHP 500, damage 20 and attackSpeed 2 give 5 + 1 = 6.
    /// </summary>
    public static float expDrop(DamageDealer unit) {
        if (unit.data is BuildingData)
            return 3;
        else if (unit.data is MeleeData) {
            var data = unit.data as MeleeData;
            return 0.01f * data.maxHP[unit.idx] + 0.1f * data.damage[unit.idx] / data.attackSpeed;
        }
        return 1;
    }

    /// <summary>
    /// Only heroes with a bag of artifacts are changed. Each artifact's value is read at its own
    /// level, and unknown ids are ignored. Bonuses are added, so a second call on the same unit
    /// stacks them again.
    /// </summary>
    public void AttachArt(DamageDealer unit) {
        if (unit == null || !(unit.pData is PHero))
            return;
        var hero = unit.pData as PHero;




        if (hero.bag == null || hero.bag.art == null)
            return;



        foreach (PArt art in hero.bag.art) {
            if (art != null) {
                switch ((ID)art.id) {
                    case (ID.ArtBotinka): {
                            unit.mod[DamageDealer.MOD_DMG] += ((ArtData) Data.GetByID(art.id)).value[art.level];
                            break;
                        }
                    case (ID.ArtShield): {
                            unit.mod[DamageDealer.MOD_HP] += ((ArtData) Data.GetByID(art.id)).value[art.level];
                            break;
                        }
                    case (ID.ArtWingedBoots): {
                            break;
                        }
                    case (ID.ArtThrowableDagger): {
                            // The throwing dagger adds a ModThrowns component that carries the
                            // artifact's value as its damage.
                            var mod = unit.gameObject.AddComponent<ModThrowns>();
                            mod.damage = ((ArtData) Data.GetByID(art.id)).value[art.level];
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Returns the other side's damage dealers, leaving out walls. Defenders get Attackers,
    /// Furniture gets an empty list, and any other team gets Defenders.
    /// </summary>
    public List<DamageDealer> GetEnemies(UnitTeam team) {
        List<DamageDealer> enemies = new List<DamageDealer>();
        if (team == UnitTeam.Furniture)
            return enemies;

        UnitTeam targetTeam = UnitTeam.Defenders;
        if (team == UnitTeam.Defenders)
            targetTeam = UnitTeam.Attackers;
        else if (team == UnitTeam.Furniture)
            return enemies;

        foreach (Unit unit in units) {
            var dmgUnit = unit as DamageDealer;
            if (dmgUnit != null && dmgUnit.team == targetTeam && !(dmgUnit.data as WallData)) {
                enemies.Add(dmgUnit);
            }
        }

        return enemies;
    }

    /// <summary>
    /// Unlike GetEnemies, this keeps walls; only damage dealers are listed.
    /// </summary>
    public List<DamageDealer> getUnitsByTeam(UnitTeam team) {
        List<DamageDealer> units = new List<DamageDealer>();

        foreach (Unit unit in this.units) {
            var dmgUnit = unit as DamageDealer;
            if (dmgUnit != null && dmgUnit.team == team) {
                units.Add(dmgUnit);
            }
        }

        return units;
    }

    /// <summary>
    /// A damage dealer gets its OnDeath call before the base removal.
    /// </summary>
    public override void kill(Unit unit) {
        var dmgUnit = unit as DamageDealer;

        if (dmgUnit != null) {
            dmgUnit.OnDeath();
        }

        base.kill(unit);
    }
}
