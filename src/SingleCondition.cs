using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One sub-task of a battle goal: kill countNeeded of the targets. A target that is dead or
/// already destroyed counts as killed.
/// </summary>
[Serializable]
public class SingleCondition
{
	/// <summary>
	/// Localization key of the task row.
	/// </summary>
	public string name;
	public ConditionType type;
	public List<DamageDealer> targets;
	public int countNeeded;
	/// <summary>
	/// 0 while in progress, 1 done, 2 failed.
	/// </summary>
	public int status;

	public SingleCondition()
	{
		targets = new List<DamageDealer>();
	}

	/// <summary>
	/// Killed targets and the count needed, shown as "{0}/{1}"; the first never shows more than
	/// the second.
	/// </summary>
	public int[] progress
	{
		get
		{
			int killed = 0;
			foreach (DamageDealer target in targets)
			{
				if (target == null || target.dead)
				{
					killed++;
				}
			}
			return new int[] { Mathf.Min(killed, countNeeded), countNeeded };
		}
	}
}
