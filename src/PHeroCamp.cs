/*
 * Hero camp holding one hero by reference. QueueScan passes it to Production.
 */
using ProtoBuf;

[ProtoContract]
public class PHeroCamp : PBuilding {

	[ProtoMember(1, AsReference=true)]
	public PHero hero;

	public void QueueScan()
	{
		Production.QueueScan(this);
	}
}
