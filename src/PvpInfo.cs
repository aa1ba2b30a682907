using ProtoBuf;

/// <summary>
/// A PvP opponent or rating row; a negative elo marks a territory the player holds.
/// </summary>
[ProtoContract]
public class PvpInfo {

	[ProtoMember(1)]
	public string udid;

	[ProtoMember(2)]
	public string name;

	[ProtoMember(3)]
	public int elo;

	[ProtoMember(4)]
	public int avatar;
}
