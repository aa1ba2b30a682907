using ProtoBuf;

/// <summary>
/// A profile item with hooks that the serializer calls before a save and after a load.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(PUnit))]
[ProtoInclude(20, typeof(PPlayer))]
public class PData : PItem
{
	public virtual void OnSave()
	{
	}

	public virtual void OnLoad()
	{
	}
}
