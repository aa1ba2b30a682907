/*
 * Serialized base for player units, holding a data ID and a level. The ProtoInclude tags select
 * the subtype in saved data.
 */
using ProtoBuf;

[ProtoContract]
[ProtoInclude(10, typeof(PUniqueUnit))]
[ProtoInclude(20, typeof(PUnitStack))]
[ProtoInclude(30, typeof(PHero))]
public class PUnit : PData {

	[ProtoMember(1)]
	public int id;
	
	[ProtoMember(2)]
	public int level;

	public override void OnSave ()
	{
		base.OnSave ();
	}

	public override void OnLoad ()
	{
		base.OnLoad ();
	}

	/// <summary>
	/// Looked up through Data.GetByID on every access. It is null when no Data has this id or the
	/// match does not implement IUnitData.
	/// </summary>
	public IUnitData data {
		get {
			return Data.GetByID(id) as IUnitData;
		}
	}
}
