/*
 * Serialized mine state: resource type, stored amount and finish timestamp, with capacity and
 * timing read from its MineData.
 */
using ProtoBuf;

[ProtoContract]
public class PMine: PBuilding {

	[ProtoMember(1)]
	public ResourceType type;

	[ProtoMember(2)]
	public int resourceAmount;

	[ProtoMember(3)]
	public double finishTimestamp;

	/// <summary>
	/// Level 0 gives 1. Otherwise the value is capacity[level - 1].
	/// </summary>
	public int currentCapacity
	{
		get {
			return level > 0 ? (data as MineData).capacity[level - 1] : 1; 
		}
	}

	/// <summary>
	/// Computed as 3600 divided by the level's resource rate, with level 0 using the first rate.
	/// For example, a rate of 120 gives 30.
	/// </summary>
	public float gatherTime
	{
		get {
			return level > 0 ? (3600f / (data as MineData).resourceRate[level - 1]) : (3600f / (data as MineData).resourceRate[0]);
		}
	}
	
	public void QueueScan()
	{
		Production.MineQueueScan(this);
	}
}
