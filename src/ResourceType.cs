/// <summary>
/// Kinds of resources. Wood to RatingPvP keep the order 1..8 that the resource arrays, bars and
/// sprites index by (int)type - 1; All and NoType fall outside it.
/// </summary>
public enum ResourceType
{
	None = 0,
	Wood = 1,
	Stone = 2,
	Iron = 3,
	Gold = 4,
	Gem = 5,
	Token = 6,
	RatingTD = 7,
	RatingPvP = 8,
	Essence = 9,
	Shard = 10,
	All = 11,
	NoType = -1
}
