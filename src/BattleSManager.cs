using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene controller of a battle: it sets the goals, starts the fight when the attack is confirmed,
/// runs the combat timer, decides victory and ends the battle. In the defense scene the waves of
/// the WaveGenerator take the place of the goals.
/// </summary>
public class BattleSManager : SceneManager
{
	/// <summary>
	/// Set when the battle entered is the island's main objective.
	/// </summary>
	public static bool finalBattle;
	/// <summary>
	/// Seconds left in the running fight.
	/// </summary>
	public static float combatTimeLeft;

	public List<ConditionPack> doToWin = new List<ConditionPack>();
	/// <summary>
	/// Length of a fight in seconds; in defense, of each wave.
	/// </summary>
	public float combatTime = 180f;
	public Spawner spawner;

	[NonSerialized]
	public BattleUManager uManager;

	private WaveGenerator generator;
	private bool inCombat;
	private bool paused;
	private int unitCount;

	protected override void Start()
	{
		uManager = Static.instance.uManager as BattleUManager;
		generator = uManager.GetComponent<WaveGenerator>();
		uManager.OnAllDie += OnAllDie;
		GUIManager.instance.onCombatCast += OnCombatCast;
		combatTimeLeft = combatTime;

		base.Start();
		StartGame();
	}

	protected override void ApplyDefault()
	{
		base.ApplyDefault();
		Static.instance.InitNav();
	}

	/// <summary>
	/// Shows the combat menu, sets the goals and starts the scene's scenario, if it has one.
	/// Goals placed in the scene are kept; without them the default ones are set. Defense has no
	/// goals.
	/// </summary>
	protected virtual void StartGame()
	{
		GUIManager.instance.onAttackConfirm += OnAttackConfirm;
		GUIManager.instance.ShowCombatMenu(generator != null);

		if (generator == null)
		{
			if (doToWin.Count == 0)
			{
				setDefaultConditions();
			}
			else
			{
				foreach (ConditionPack pack in doToWin)
				{
					pack.init();
				}
				GUIManager.instance.ShowCombatTasks();
			}
		}

		if (Static.instance.sScenario != null)
		{
			Static.instance.sScenario.loadScene(Static.instance.sScenario.currentStep);
		}
	}

	/// <summary>
	/// One goal: destroy every enemy on the field.
	/// </summary>
	public virtual void setDefaultConditions()
	{
		doToWin.Clear();
		ConditionPack pack = new ConditionPack();
		pack.name = "gui_bigtask_base";
		SingleCondition sub = new SingleCondition();
		sub.name = "gui_smalltask_base";
		sub.type = ConditionType.KillEnemy;
		pack.conditions.Add(sub);
		pack.init();
		doToWin.Add(pack);

		GUIManager.instance.ShowCombatTasks();
	}

	/// <summary>
	/// Starts the fight and its timer; in defense it also sends the next wave.
	/// </summary>
	public void OnAttackConfirm()
	{
		combatTimeLeft = combatTime;
		inCombat = true;
		paused = false;
		unitCount = uManager.units.Count;

		if (generator != null)
		{
			generator.LaunchWave();
		}
	}

	/// <summary>
	/// The goals are checked again whenever the number of units changes. The timer runs only
	/// after the combat tutorial, as its label does.
	/// </summary>
	private void Update()
	{
		if (!inCombat || paused)
		{
			return;
		}

		if (uManager.units.Count != unitCount)
		{
			unitCount = uManager.units.Count;
			UpdateVictoryConditions(true);
		}

		if (!inCombat || !Player.combatTutorialComplete)
		{
			return;
		}

		combatTimeLeft -= Time.deltaTime;
		if (combatTimeLeft <= 0)
		{
			EndCombat(UpdateVictoryConditions(false));
		}
	}

	public void PauseCombat()
	{
		paused = true;
	}

	public void ResumeCombat()
	{
		paused = false;
	}

	/// <summary>
	/// Refreshes the goals on screen and returns whether one of them is done, which is a
	/// victory. With endNow a victory ends the battle at once.
	/// </summary>
	public virtual bool UpdateVictoryConditions(bool endNow)
	{
		bool victory = false;
		foreach (ConditionPack pack in doToWin)
		{
			if (pack.checkPack() == 1)
			{
				victory = true;
			}
		}

		GUIManager.instance.UpdateCombatTasks();
		GUIManager.instance.SetCombatButton(victory);

		if (victory && endNow)
		{
			EndCombat(true);
		}
		return victory;
	}

	/// <summary>
	/// One side has no units left. In defense an empty field between waves beats no one: the
	/// waves decide.
	/// </summary>
	private void OnAllDie(bool enemiesDied)
	{
		if (enemiesDied && generator != null)
		{
			return;
		}
		EndCombat(UpdateVictoryConditions(false));
	}

	private void EndCombat(bool victory)
	{
		if (!inCombat)
		{
			return;
		}
		BattleFinal(victory);
	}

	/// <summary>
	/// Stops the fight, fails the goals left open, records the result and shows the final
	/// screen, whose confirm button leaves the battle.
	/// </summary>
	public virtual void BattleFinal(bool victory)
	{
		inCombat = false;
		uManager.stopAllUnits();

		foreach (ConditionPack pack in doToWin)
		{
			foreach (SingleCondition condition in pack.conditions)
			{
				if (condition.status == 0)
				{
					condition.status = 2;
				}
			}
			pack.checkPack();
		}
		GUIManager.instance.UpdateCombatTasks();

		if (generator != null)
		{
			generator.ApplyResult(victory);
		}
		else if (victory)
		{
			Static.instance.Player.ApplyVictory();
		}
		// The battle entered from the map is settled; a later battle must not apply to it again.
		Static.instance.Player.lastBattleID = -1;

		GUIManager.instance.onBattleFinalConfirm -= LeaveBattle;
		GUIManager.instance.onBattleFinalConfirm += LeaveBattle;
		GUIManager.instance.ShowCombatFinalMenu(victory);
	}

	/// <summary>
	/// After an island's final battle and after defense the way leads home; otherwise back to
	/// the explore map.
	/// </summary>
	private void LeaveBattle()
	{
		SceneParam sceneParam = new SceneParam();
		sceneParam.sceneName = finalBattle || generator != null ? "NewCity" : string.Empty;
		Static.instance.LoadScene(sceneParam);
	}

	/// <summary>
	/// Leaves without a result: back to the explore map, or home from defense.
	/// </summary>
	public virtual void Retreat()
	{
		SceneParam sceneParam = new SceneParam();
		sceneParam.sceneName = generator != null ? "NewCity" : string.Empty;
		Static.instance.LoadScene(sceneParam);
	}

	/// <summary>
	/// A combat button sends what it puts on the field: a barrack's or hero's index, or a spell's
	/// id (the Darkfog spell is laid on the water like a bridge).
	/// </summary>
	private void OnCombatCast(SpawnType type, int id)
	{
		spawner.SetSpawnProp(type, id);
	}

	/// <summary>
	/// The GUI outlives the scene, so its events let go of this manager.
	/// </summary>
	private void OnDestroy()
	{
		if (GUIManager.instance == null)
		{
			return;
		}
		GUIManager.instance.onCombatCast -= OnCombatCast;
		GUIManager.instance.onAttackConfirm -= OnAttackConfirm;
		GUIManager.instance.onBattleFinalConfirm -= LeaveBattle;
	}
}
