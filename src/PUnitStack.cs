using ProtoBuf;

/// <summary>
/// A stack of identical troops in a barrack or its training queue.
/// </summary>
[ProtoContract]
public class PUnitStack : PUnit {

	[ProtoMember(1)]
	public int amount;
}
