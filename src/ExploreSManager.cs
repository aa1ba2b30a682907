/*
 * Runs an exploration map scene. It picks the main hero and sidekick by the player's man flag,
 * builds the scenario id from the static episode and level, and lets the base class restore a
 * saved scenario or start a default one. ApplyDefault generates a fresh map from the clock.
 * ApplyScenario rebuilds the saved map from its seed and copies back positions and per-index
 * flags, which SaveScenario writes in the same index order. Opening a battle or going home saves
 * first, so a return restores the map, while finishing the map drops its saved state.
 */
using UnityEngine;

public class ExploreSManager : SceneManager {
    /// <summary>
    /// These are static, so they outlive scene loads. They choose which saved scenario the map
    /// uses, and goHome resets both to 0.
    /// </summary>
    public static int currentEpisode = 0;
    public static int currentLevel = 0;

    public MapManager map;
    public Hero champion;
    public Hero enchantress;
    public Transform mainHeroMarker;

    [System.NonSerialized]
    public Hero hero;
    public string NextSceneName;

    private GameCamera mainCamera;
    private Player player;
    private GUIDispatcher GUID;
    private ExploreUManager uManager;
    private HeroMover mover;

    /// <summary>
    /// The casts drop any fraction; (2, 3) gives "Explore_2_3".
    /// </summary>
    public static string getScenID(Vector2 e) {
        return getScenID((int) e.x, (int) e.y);
    }

    public static string getScenID(int ep, int st) {
        return "Explore_" + ep + "_" + st;
    }

    protected override void Start() {
        if (champion != null && enchantress != null) {
            hero = PPlayer.man ? champion : enchantress;
            hero.sidekick = PPlayer.man ? enchantress : champion;
            mainHeroMarker.parent = hero.transform;
            mainHeroMarker.localPosition = Vector3.zero;
        }

        // This must come before base.Start, which looks up the saved scenario by this id.
        param.scenarioId = getScenID(currentEpisode, currentLevel);

        base.Start();
        mainCamera = Static.instance.MainCamera;
        player = Static.instance.Player;
        uManager = Static.instance.uManager as ExploreUManager;

        if (hero != null) {
            // The mover sits on the camera object and follows the chosen hero. Without a hero, the
            // camera only shows the marker.
            mover = mainCamera.gameObject.AddComponent<HeroMover>();
            mover.hero = hero;
        }
        else {
            mainCamera.Show(mainHeroMarker.position, null);
        }

        GUIManager.instance.ShowExploreMenu();

        // The count of spawned barracks restarts at 0 each time the scene starts.
        player.spawnedBarracks = 0;

        StartGame();
    }

    /// <summary>
    /// Replaces the previous HeroMover with a new one; it does not set the sidekick.
    /// </summary>
    public void reInitHero() {
        hero = PPlayer.man ? champion : enchantress;
        mainHeroMarker.parent = hero.transform;
        mainHeroMarker.localPosition = Vector3.zero;
        Destroy(mover);
        mover = mainCamera.gameObject.AddComponent<HeroMover>();
        mover.hero = hero;
    }

    protected override void ApplyDefault() {
        base.ApplyDefault();

        // The seed comes from the current clock ticks, so each default start lays out a new map.
        map.init((int) System.DateTime.Now.Ticks, Player.lastCompleteMap);

        Static.instance.InitNav();
        // Each battle's index is its slot in the saved enemies list.
        for (int i = 0; i < map.battles.Length; i++) {
            map.battles[i].openBattle += OpenBattle;
            map.battles[i].ID = i;
        }
        if (map.mainObjective != null)
            map.mainObjective.tapped += EndScene;

        // A first road with no altar is switched off here, and then activated directly after
        // initStates.
        if (map.roads.Length > 0 && map.roads[0].altar == null) {
            map.roads[0].state = AltarState.off;
        }
        Static.instance.Player.lastBattleID = -1;

        map.initStates();

        // For handmades
        if (map.roads.Length > 0 && map.roads[0].altar == null)
            map.tryActivateRoad(0);
    }

    protected override void ApplyScenario(PScenario scenario) {
        // Only an exact PExploreScenario is applied. Any other type returns before the map is
        // built.
        if (scenario.GetType() != typeof(PExploreScenario))
            return;

        PExploreScenario pScenario = scenario as PExploreScenario;

        map.init(pScenario.seed, new Vector2(pScenario.genEp, pScenario.genStep));
        Static.instance.InitNav();

        if (hero != null) {
            hero.transform.position = pScenario.playerPos;
            if (hero.sidekick != null)
                hero.sidekick.transform.position = pScenario.sidekickPos;
        }

        if (Static.instance.sScenario != null)
            Static.instance.sScenario.currentStep = pScenario.sceneStep;

        if (map.mainObjective != null)
            map.mainObjective.tapped += EndScene;
        // Each restore loop stops at the shorter of the map's list and the save's list, so only
        // the shared leading entries come back.
        for (int i = 0; i < map.battles.Length && i < pScenario.enemies.Count; i++)
            map.battles[i].isLooted = pScenario.enemies[i];
        for (int i = 0; i < map.roads.Length && i < pScenario.roads.Count; i++)
            map.roads[i].state = pScenario.roads[i];
        for (int i = 0; i < map.loot.Count && i < pScenario.looted.Count; i++)
            map.loot[i].isLooted = pScenario.looted[i];
        for (int i = 0; i < map.buildable.Count && i < pScenario.buildings.Count; i++)
            map.buildable[i].isBuilt = pScenario.buildings[i];

        Static.instance.Player.lastBattleID = -1;

        // Once the main objective is looted, the battles stay unhooked and initStates is not run.
        if (map.mainObjective != null && map.mainObjective.isLooted) {
            return;
        }

        for (int i = 0; i < map.battles.Length; i++) {
            map.battles[i].openBattle += OpenBattle;
            map.battles[i].ID = i;
        }

        map.initStates();
    }

    protected override PScenario SaveScenario() {
        PExploreScenario scenario = new PExploreScenario();

        if (hero != null) {
            scenario.playerPos = hero.transform.position;

            if (hero.sidekick != null)
                scenario.sidekickPos = hero.sidekick.transform.position;
        }

        if (Static.instance.sScenario != null)
            scenario.sceneStep = Static.instance.sScenario.currentStep;
        if (Static.instance.sScenario != null)
            scenario.sceneStep = Static.instance.sScenario.currentStep;
        for (int i = 0; i < map.battles.Length; i++)
            scenario.enemies.Add(map.battles[i].isLooted);
        for (int i = 0; i < map.roads.Length; i++)
            scenario.roads.Add(map.roads[i].state);
        for (int i = 0; i < map.loot.Count; i++)
            scenario.looted.Add(map.loot[i].isLooted);
        for (int i = 0; i < map.buildable.Count; i++)
            scenario.buildings.Add(map.buildable[i].isBuilt);

        // The seed and the openedAt pair let ApplyScenario regenerate the same map before the
        // saved flags are laid back on it.
        scenario.seed = map.seed;
        scenario.genEp = (int) map.openedAt.x;
        scenario.genStep = (int) map.openedAt.y;

        return scenario;
    }

    private void StartGame() {
        if (Static.instance.sScenario != null) {
            // Start at the current step
            Static.instance.sScenario.loadScene(Static.instance.sScenario.currentStep);
        }

        //initialize borderclouds after everything (important)
        BorderClouds[] clouds = GetComponentsInChildren<BorderClouds>();
        foreach (var c in clouds)
            c.init();
    }

    /// <summary>
    /// Without a parameter, it opens the BattleNextGen scene. The map is saved first, so a return
    /// restores it.
    /// </summary>
    private void OpenBattle(SceneParam param = null) {
        if (param == null) {
            param = new SceneParam();
            param.sceneName = "BattleNextGen";
        }
        SaveGame();
        Static.instance.LoadScene(param);
    }

    public void goHome() {
        // Does nothing until the combat tutorial is complete.
        if (!Player.combatTutorialComplete)
            return;
        SaveGame();
        ExploreSManager.currentEpisode = 0;
        ExploreSManager.currentLevel = 0;
        BattleSManager.finalBattle = false;
        param = new SceneParam();
        param.sceneName = "NewCity";
        Static.instance.LoadScene(param);
    }

    public void EndScene() {
        // Only handmade maps grant progress.
        if (map.handMade)
            Player.GainProgress(currentEpisode, currentLevel);

        // Remove current scenario from saved scenarios to start it from start again
        string id = getScenID(currentEpisode, currentLevel);
        PPlayer.savedScenarios.Remove(id);
        PPlayer.scenariosUnlock.Remove(id);

        SceneParam param = new SceneParam();
        param.sceneName = NextSceneName;
        Static.instance.LoadScene(param);
    }

    public void HideScene() {
        // The scene is parked inactive under Static.instance's transform with the mover off;
        // ShowScene undoes each of these steps.
        mover.enabled = false;
        transform.parent = Static.instance.transform;
        gameObject.SetActive(false);
    }

    public void ShowScene() {
        mover.enabled = true;
        transform.parent = null;
        gameObject.SetActive(true);
    }

    private void OnDestroy() {
        // The mover lives on the camera object rather than on this one, so it has to be destroyed
        // by hand.
        Destroy(mover);
    }
}
