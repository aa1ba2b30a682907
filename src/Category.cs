/// <summary>
/// Shop categories of the city buildings; the names are localization keys.
/// </summary>
public enum Category
{
	Army,
	Economy
}
