/// <summary>
/// The unit stat that a spell modifier changes; none is read by the code yet.
/// </summary>
public enum UnitProp
{
}
