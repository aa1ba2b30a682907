using System.Collections.Generic;

/// <summary>
/// The result of a PvP battle sent to the server: losses, the share of loot taken, and stars.
/// </summary>
public class SwagInfo {

	public List<PUnitStack> casulates;
	public Dictionary<ResourceType, float> resources;
	public int stars;
}
