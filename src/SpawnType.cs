/// <summary>
/// What a combat button puts on the field when the player taps.
/// </summary>
public enum SpawnType
{
	None,
	Magic,
	Hero,
	Barracks,
	Bridge
}
