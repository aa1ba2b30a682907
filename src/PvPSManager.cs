/*
 * Runs a PvP battle. It finds the opponent, shows the combat menu with an entry price, and sets up
 * three condition packs; each fully completed pack counts as a star. At the end it sends
 * casualties from the unit manager's victims, the star count and loot ratios to the end-game
 * coroutine. On a win it also blanks out the opponent's entry in the player's list.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;

public class PvPSManager : BattleSManager {
    /// <summary>
    /// One star for each condition pack whose checkPack returns 1.
    /// </summary>
    public int stars {
        get {
            int res = 0;
            foreach (var pack in doToWin)
                if (pack.checkPack() == 1)
                    res++;
            return res;
        }
    }

    protected bool needMoney;

    public override bool UpdateVictoryConditions(bool endNow) {
        // The base check always runs with endNow false, whatever the caller passes.
        endNow = false;

        return base.UpdateVictoryConditions(endNow);
    }

    public override void BattleFinal(bool victory) {
        PvPUManager uMan = Static.instance.uManager as PvPUManager;
        var swag = new SwagInfo();
        var losses = new List<PUnitStack>();
        // Each victims entry becomes a loss record with that id's count and the player's current
        // level for it.
        foreach (var p in uMan.victims) {
            var info = new PUnitStack();
            losses.Add(info);

            info.id = p.Key;
            info.amount = p.Value;
            info.level = PPlayer.getLevel(p.Key);
        }
        swag.casulates = losses;
        swag.stars = stars;
        PPlayer enemyProfile = PItem.GetAll<PPlayer>(uMan.enemyProfile)[0];
        var loot = new Dictionary<ResourceType, float>();
        foreach (var looted in uMan.resourcesLoot) {
            // Loot is measured against 30% of the opponent's stock: 150 taken from 1000 gives 150
            // / 300 = 0.5. A stock of 0 gives 0.
            loot[looted.Key] = enemyProfile._resources[looted.Key] != 0 ? (looted.Value / (enemyProfile._resources[looted.Key] * 0.30f)) : 0;
        }
        swag.resources = loot;
        Static.instance.StartCoroutine(DataTransfer.EndGame(swag.stars, swag));

        finalBattle = true;

        // After a win, the matching opponent entry gets a cleared udid and a fixed name and elo.
        if (victory && param.pvpEnemy != null) {
            for (int i = 0; i < PPlayer.pvpEnemies.Length; i++)
                if (PPlayer.pvpEnemies[i] == param.pvpEnemy) {
                    PPlayer.pvpEnemies[i].udid = string.Empty;
                    PPlayer.pvpEnemies[i].name = "Under attack";
                    PPlayer.pvpEnemies[i].elo = -256;
                }
        }

        base.BattleFinal(victory);
    }

    public override void setDefaultConditions() {
        var enemies = uManager.GetEnemies(UnitTeam.Attackers);
        // When there are no defenders, the existing conditions are kept.
        if (enemies.Count == 0)
            return;

        doToWin.Clear();
        ConditionPack pack = new ConditionPack();
        pack.name = "gui_bigtask_conquer_pvp";
        SingleCondition sub = new SingleCondition();
        sub.name = "gui_smalltask_heroes_pvp";
        // The first pack asks for every defending hero of the two hero ids and the castle to be
        // killed.
        sub.targets = enemies.FindAll(x => x.data.ID == (int)(ID.HeroWarrior) || x.data.ID == (int)(ID.HeroArcher));
        sub.countNeeded = sub.targets.Count;
        sub.type = ConditionType.KillCount;
        pack.conditions.Add(sub);
        sub = new SingleCondition();
        sub.name = "gui_smalltask_castle_pvp";
        sub.targets.Add(enemies.Find(x => x.data.ID == (int)ID.BuildingCastle));
        sub.countNeeded = sub.targets.Count;
        sub.type = ConditionType.KillCount;
        pack.conditions.Add(sub);

        pack.init();

        doToWin.Add(pack);

        pack = new ConditionPack();
        pack.name = "gui_bigtask_loot_pvp";
        sub = new SingleCondition();
        sub.name = "gui_smalltask_loot_pvp";
        sub.targets = enemies.FindAll(x => x is LootableBuilding);
        // 80% of the lootable buildings, rounded: 5 gives 4, and 3 gives round(2.4) = 2.
        sub.countNeeded = Mathf.RoundToInt(0.8f * sub.targets.Count);
        sub.type = ConditionType.KillCount;
        pack.conditions.Add(sub);
        pack.init();
        doToWin.Add(pack);

        pack = new ConditionPack();
        pack.name = "gui_bigtask_base_pvp";
        sub = new SingleCondition();
        sub.name = "gui_smalltask_base_pvp";
        sub.type = ConditionType.KillEnemy;
        pack.conditions.Add(sub);
        pack.init();
        doToWin.Add(pack);

        GUIManager.instance.ShowCombatTasks();
    }

    protected override void StartGame() {
        GUIManager.instance.onAttackConfirm += OnAttackConfirm;

        // Without a passed opponent, the first listed one whose udid equals Static.instance.enemy
        // is used.
        if (param.pvpEnemy == null && PPlayer.pvpEnemies != null)
            for (int i = 0; i < PPlayer.pvpEnemies.Length; i++) {
                if (PPlayer.pvpEnemies[i] != null && PPlayer.pvpEnemies[i].udid == Static.instance.enemy) {
                    param.pvpEnemy = PPlayer.pvpEnemies[i];
                    break;
                }
            }

        if (param.explore) {
            GUIManager.instance.ShowCombatMenu(false, true);
        }
        else {
            // The price is 2·√rating + 50, truncated, so a rating of 400 gives 90 and no rating
            // gives 50. Explore battles show no price.
            int price = PPlayer.resources.ContainsKey(ResourceType.RatingPvP) ? (int) (2f * Mathf.Sqrt(PPlayer.resources[ResourceType.RatingPvP])) + 50 : 50;
            needMoney = true;
            GUIManager.instance.ShowCombatMenu(false, false, price);
        }
    }

    public IEnumerator reInitConditions() {
        // Waits for the end of the frame before rebuilding; it must be run through StartCoroutine.
        yield return new WaitForEndOfFrame();
        setDefaultConditions();
    }

    /// <summary>
    /// Goes straight back to the city without the base class's retreat.
    /// </summary>
    public override void Retreat() {
        SceneParam sceneParam = new SceneParam();
        sceneParam.sceneName = "NewCity";
        Static.instance.LoadScene(sceneParam);
    }
}
