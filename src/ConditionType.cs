/// <summary>
/// An enum of two values, KillCount and KillEnemy, numbered 0 and 1 by default.
/// </summary>
public enum ConditionType
{
	KillCount,
	KillEnemy
}
