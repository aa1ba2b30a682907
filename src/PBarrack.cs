/*
 * Serialized barrack state: trained stacks, queued stacks and a finish timestamp. QueueScan passes
 * the barrack to Production for processing.
 */
using ProtoBuf;
using System.Collections.Generic;

[ProtoContract]
public class PBarrack : PBuilding {

	public PBarrack() : base() {}

	/// <summary>
	/// AsReference keeps shared PUnitStack instances as one object across a save and load.
	/// </summary>
	[ProtoMember(1, AsReference=true)]
	public List<PUnitStack> units = new List<PUnitStack>();

	[ProtoMember(2, AsReference=true)]
	public List<PUnitStack> queue = new List<PUnitStack>();

	[ProtoMember(3)]
	public double finishTimestamp;

	public void QueueScan()
	{
		Production.BarrackQueueScan(this);
	}
}
