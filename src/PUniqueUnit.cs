using UnityEngine;
using ProtoBuf;

/// <summary>
/// The profile of a placed, unique unit or building, matched to its scene object by instanceID.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(PBuilding))]
public class PUniqueUnit : PUnit {

	[ProtoMember(1)]
	public int instanceID;

	[ProtoMember(2)]
	public string sceneName;

	[ProtoMember(3)]
	public Vector3 pos;

	/// <summary>
	/// The live scene object; not saved.
	/// </summary>
	public Unit unit;

	public PUniqueUnit() : base() {}

	/// <summary>
	/// The scene object writes its current state, such as a moved building's place, before the
	/// profile is saved.
	/// </summary>
	public override void OnSave ()
	{
		base.OnSave ();
		if(unit != null && unit.pData == this)
			unit.saveProfile();
	}

	public void Remove()
	{
		PItem.Remove(this);
	}
}
