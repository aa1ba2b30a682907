/*
 * Serialized base for all buildings, adding an upgrade timestamp to PUniqueUnit. The ProtoInclude
 * tags identify each subtype in saved data, so they must stay unchanged for old saves to load.
 * UpgradeBuildingScan passes the building to Production.
 */
using ProtoBuf;

[ProtoContract]
[ProtoInclude(10, typeof(PBarrack))]
[ProtoInclude(20, typeof(PLab))]
[ProtoInclude(30, typeof(PCastle))]
[ProtoInclude(40, typeof(PMageTower))]
[ProtoInclude(50, typeof(PMine))]
[ProtoInclude(60, typeof(PStore))]
[ProtoInclude(70, typeof(PHeroCamp))]
public class PBuilding : PUniqueUnit {

	public PBuilding() : base() {}

	[ProtoMember(1)]
	public double upgradeTimestamp;

	public void UpgradeBuildingScan()
	{
		Production.UpgradeBuildingScan(this);
	}
}
