/// <summary>
/// The names are the altar animator's state names.
/// </summary>
public enum AltarState
{
	off,
	on,
	locked
}
