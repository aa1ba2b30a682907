/*
 * Base for scene controllers. Awake registers the controller as Static.instance.sManager and keys
 * its scenario by the loaded scene name. Start then applies the saved scenario under that key,
 * unless told to ignore it, or else the default. Subclasses override the apply, default and save
 * hooks, and SaveGame stores what the save hook returns, skipping null.
 */
using System;
using UnityEngine;

public class SceneManager : MonoBehaviour {
    private Player Player;

    protected SceneParam param = new SceneParam();

    protected virtual void Awake() {
        Static.instance.sManager = this;
        Player = Static.instance.Player;
        // Subclasses may replace this key before the base Start runs.
        param.scenarioId = Application.loadedLevelName;
    }

    protected virtual void Start() {
        LoadGame();
    }

    private void LoadGame() {
        if (!param.ignoreScenario && PPlayer.savedScenarios.ContainsKey(param.scenarioId)) {
            ApplyScenario(PPlayer.savedScenarios[param.scenarioId]);
        }
        else {
            ApplyDefault();
        }
    }

    /// <summary>
    /// An empty incoming id keeps the current one, while the ignore, win and explore flags and the
    /// PvP opponent are always overwritten.
    /// </summary>
    public void SetParam(SceneParam newParam) {
        if (!string.IsNullOrEmpty(newParam.scenarioId))
            param.scenarioId = newParam.scenarioId;
        param.ignoreScenario = newParam.ignoreScenario;
        param.win = newParam.win;
        param.explore = newParam.explore;
        param.pvpEnemy = newParam.pvpEnemy;
    }

    protected virtual void ApplyScenario(PScenario scenario) { }

    protected virtual void ApplyDefault() { }

    protected virtual PScenario SaveScenario() {
        return null;
    }

    /// <summary>
    /// The base hook returns null, so a manager that does not override it saves nothing.
    /// </summary>
    public void SaveGame() {
        PScenario scenario = SaveScenario();
        if (scenario != null) {
            PPlayer.savedScenarios[param.scenarioId] = scenario;
        }
    }
}

[Serializable]
public class SceneParam {
    public string sceneName;
    public string scenarioId;
    public bool secondTransitionZoomIn = true;
    public bool firstTransitionZoomIn = false;
    public bool win = false;
    public bool ignoreScenario = false;
    public bool explore = false;

    public PvpInfo pvpEnemy;
}
