/// <summary>
/// An enum of two values, WorldSpace and ScreenSpace, numbered 0 and 1 by default.
/// </summary>
public enum FloatingElementMode
{
	WorldSpace,
	ScreenSpace
}
