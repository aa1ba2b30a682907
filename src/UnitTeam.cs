public enum UnitTeam
{
	Attackers,
	Defenders,
	/// <summary>Neutral objects that neither side attacks.</summary>
	Furniture
}
