/// <summary>
/// Tutorial lines, kept as completed in the profile.
/// </summary>
public enum TutorialLines
{
	none,
	defTutor,
	usePortal,
	gender,
	buildGold
}
