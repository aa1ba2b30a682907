/*
 * Serialized lab state: one queued upgrade, defaulting to (ID.None, 0), and a finish timestamp.
 */
using ProtoBuf;
using System.Collections.Generic;

[ProtoContract]
public class PLab : PBuilding {
	
	[ProtoMember(1)]
	public KeyValuePair<ID, int> queuedUpgrade = new KeyValuePair<ID , int>(ID.None, 0);

	[ProtoMember(2)]
	public double finishTimestamp;

	public void QueueScan()
	{
		Production.QueueScan(this);
	}
}
