/// <summary>
/// An enum of two values, Soldier and Loot, numbered 0 and 1 by default.
/// </summary>
public enum UnitGroup
{
	Soldier,
	Loot
}
