/// <summary>
/// How many resource particles a burst emits.
/// </summary>
public enum EmissionControl
{
	One,
	Two,
	Three,
	Few,
	Several,
	Many
}
