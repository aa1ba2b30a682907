/*
 * Serialized hero: experience, respawn timestamp and a Bag.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract(AsReferenceDefault=true)]
public class PHero : PUnit {

	[ProtoMember(1)]
	public float curExp;

	[ProtoMember(2)]
	public double respawnTimestamp;

	[ProtoMember(3)]
	public Bag bag = new Bag();

	/// <summary>
	/// Gives a missing bag array six slots. Bag later resizes it to artLimit.
	/// </summary>
	public override void OnLoad ()
	{
		base.OnLoad ();
		if(bag.art == null)
			bag.art = new PArt[6];
	}
}
