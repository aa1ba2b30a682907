/*
 * Checks ConditionPack.checkPack, which gives 0 while a goal is open, 1 when it is done and 2 when
 * it has failed.
 */
using UnityEngine;
using Xunit;

public class ConditionTests : Scene
{
	[Fact]
	public void AGoalIsDoneWhenItsTargetsFallAndFailedWhenASubGoalFails()
	{
		StartGame();
		var first = new GameObject("First").AddComponent<DamageDealer>();
		var second = new GameObject("Second").AddComponent<DamageDealer>();
		var kill = new SingleCondition { type = ConditionType.KillCount, countNeeded = 2 };
		kill.targets.Add(first);
		kill.targets.Add(second);
		var pack = new ConditionPack();
		pack.conditions.Add(kill);
		pack.init();

		Object.DestroyImmediate(first.gameObject);
		// After the first of the two needed kills, progress reads {1, 2}.
		Assert.Equal(new[] { 1, 2 }, kill.progress);
		Assert.Equal(0, pack.checkPack());
		Object.DestroyImmediate(second.gameObject);
		Assert.Equal(1, pack.checkPack());

		var lost = new ConditionPack();
		lost.conditions.Add(new SingleCondition { countNeeded = 1, status = 2 });
		Assert.Equal(2, lost.checkPack());
		lost.conditions[0].status = 1;
		// Setting the failed sub-goal's status to 1 afterwards still gives 2.
		Assert.Equal(2, lost.checkPack());
	}
}
