/// <summary>
/// No role is read by the code yet.
/// </summary>
public enum UnitRole
{
}
