using ProtoBuf;

/// <summary>
/// An artifact in a bag: its data ID and its level, the index into ArtData.value.
/// </summary>
[ProtoContract]
public class PArt {

	[ProtoMember(1)]
	public int id;

	[ProtoMember(2)]
	public int level;
}
