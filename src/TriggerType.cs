/// <summary>
/// What a scenario step waits for.
/// </summary>
public enum TriggerType
{
	none,
	unitPos,
	unitHP,
	objectUse,
	faceButton,
	timeSkip,
	buildingTap,
	buildingBuild
}
