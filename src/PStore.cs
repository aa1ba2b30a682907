/*
 * Serialized storage building that records its resource type.
 */
using ProtoBuf;

[ProtoContract]
public class PStore : PBuilding {
	
	[ProtoMember(1)]
	public ResourceType type;
}
