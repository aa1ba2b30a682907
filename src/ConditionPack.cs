using System;
using System.Collections.Generic;

/// <summary>
/// One battle goal ("big task"): it is done when every one of its conditions is done.
/// </summary>
[Serializable]
public class ConditionPack
{
	/// <summary>
	/// Localization key of the goal row.
	/// </summary>
	public string name;
	public List<SingleCondition> conditions;
	/// <summary>
	/// 0 while in progress, 1 done, 2 failed.
	/// </summary>
	public int status;

	public ConditionPack()
	{
		conditions = new List<SingleCondition>();
	}

	/// <summary>
	/// Resets the goal. A KillEnemy condition without targets takes every enemy on the field now
	/// and needs them all.
	/// </summary>
	public void init()
	{
		status = 0;
		foreach (SingleCondition condition in conditions)
		{
			condition.status = 0;
			if (condition.type == ConditionType.KillEnemy && condition.targets.Count == 0)
			{
				condition.targets = (Static.instance.uManager as BattleUManager).GetEnemies(UnitTeam.Attackers);
				condition.countNeeded = condition.targets.Count;
			}
		}
	}

	/// <summary>
	/// Updates the statuses and returns the goal's: 1 done, 2 failed, 0 in progress. A finished
	/// goal or condition keeps its status.
	/// </summary>
	public int checkPack()
	{
		if (status != 0)
		{
			return status;
		}
		int done = 0;
		foreach (SingleCondition condition in conditions)
		{
			if (condition.status == 0)
			{
				int[] progress = condition.progress;
				if (progress[0] >= progress[1])
				{
					condition.status = 1;
				}
			}
			if (condition.status == 2)
			{
				status = 2;
				return status;
			}
			if (condition.status == 1)
			{
				done++;
			}
		}
		if (done == conditions.Count)
		{
			status = 1;
		}
		return status;
	}
}
