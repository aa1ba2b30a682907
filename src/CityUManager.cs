using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// City unit manager; sets hero levels from experience and spawns unique units.
/// </summary>
public class CityUManager : UnitManager {
    public override void Awake() {
        base.Awake();

        List<PHero> _heroes = PItem.GetAll<PHero>();

        foreach (PHero hero in _heroes) {
            var data = hero.data as HeroData;

            if (data == null)
                continue;

            float exp = hero.curExp;
            int lvl = 1;
            // Level is 1 plus each threshold the running remainder still covers. With requirements
            // 10,20 and 25 exp, the result is 2 (15 remains, then -5).
            for (int i = 0; i < data.expReq.Length; i++) {
                exp -= data.expReq[i];

                if (exp >= 0) {
                    lvl++;
                }
            }
            hero.level = lvl;
            // Stores the grade by unit id, so heroes that share an id overwrite each other.
            PPlayer.unitGrades[hero.data.getID()] = lvl;
        }

        // Unique units appear only after the combat tutorial; existing ones reload their profile
        // instead of spawning again.
        if (Player.combatTutorialComplete) {
            var units = PItem.GetAll<PUniqueUnit>();
            foreach (PUniqueUnit unit in units) {
                if (unit.unit == null) {
                    unit.unit = spawn(unit);
                }
                else {
                    unit.unit.loadProfile();
                }
            }
        }

        // The grid and the camera's bounds follow the town, and the city's menu opens, as the
        // other scenes' managers do for their maps and menus.
        Static.instance.InitNav();
        GUIManager.instance.ShowCityMenu();
    }

    /// <summary>
    /// A new player's town stays empty until the combat tutorial is over: its menu closes, and once
    /// the hero is picked the episode map opens as the way on to the first island, once the scroll
    /// menu has started closed; before the pick, the name's confirm opens it.
    /// </summary>
    void Start() {
        if (!Player.combatTutorialComplete) {
            GUIManager.instance.HideCityMenu();
            if (PPlayer.tutorialComplete[TutorialLines.gender])
                GUIManager.instance.ShowMapMenu();
        }
    }

    public override Unit AttachUnitScript(GameObject entObject, IUnitData entData) {
        Unit unit = entObject.GetComponent<Unit>();

        if (unit == null) {
            if (entData is BarrackData)
                unit = entObject.AddComponent<Barrack>();
            else if (entData is MineData)
                unit = entObject.AddComponent<Mine>();
            else if (entData is StorageData)
                unit = entObject.AddComponent<Store>();
            else if (entData is MageTowerData)
                unit = entObject.AddComponent<MageTower>();
            else if (entData.getID() == (int)ID.BuildingPortal)
                unit = entObject.AddComponent<Portal>();
            else if (entData.getID() == (int)ID.BuildingHeroCamp)
                unit = entObject.AddComponent<HeroCamp>();
            else if (entData.getID() == (int)ID.BuildingLab)
                unit = entObject.AddComponent<Lab>();
            else if (entData.getID() == (int)ID.CityWall)
                unit = entObject.AddComponent<CityWall>();
            else if (entData as CityBuildingData) {
                unit = entObject.AddComponent<CityBuilding>();
            }
            else if ((entData as CityMeleeData) || entData is HeroData || entData.getID() == (int)ID.PeasantCollector || entData.getID() == (int)ID.PeasantRepairer
                     || entData.getID() == (int)ID.PeasantBuilder) {
                unit = entObject.AddComponent<CityMover>();
            }
        }

        return unit;
    }

    public override void AttachObjects(Unit unit) {
        var cityBuilding = unit as CityBuilding;
        if (cityBuilding != null) {
            IslandData island = Item.GetAll<IslandData>().Find(x => x.size == cityBuilding.data.data.islandSize);

            if (island != null) {
                GameObject obj = Instantiate(island.prefab) as GameObject;
                obj.name = obj.name.Replace("(Clone)", string.Empty);
                unit.transform.parent = obj.transform;
                // The world position becomes the offset inside the island, so the building keeps
                // its spot relative to the island's origin.
                unit.transform.localPosition = unit.transform.position;
            }
        }
    }
}
