/// <summary>
/// No effect type is read by the code yet.
/// </summary>
public enum EffectType
{
}
