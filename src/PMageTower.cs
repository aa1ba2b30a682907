/*
 * Serialized mage-tower state: available spell slots, a queued upgrade and a finish timestamp.
 */
using ProtoBuf;
using System.Collections.Generic;

[ProtoContract]
public class PMageTower : PBuilding {
	
	/// <summary>
	/// OverwriteList makes a loaded array replace the three-element default instead of being
	/// appended to it.
	/// </summary>
	[ProtoMember(1, OverwriteList=true)]
	public int[] availableSpells = new int[3];

	[ProtoMember(2)]
	public KeyValuePair<ID, int> queuedUpgrade = new KeyValuePair<ID , int>(ID.None, 0);

	[ProtoMember(3)]
	public double finishTimestamp;

	public void QueueScan()
	{
		Production.QueueScan(this);
	}
}
