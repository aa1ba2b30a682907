using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf.Meta;
using UnityEngine;

/// <summary>
/// Writes the profile registry as one protobuf-net profile, as base64 text, and reads one back.
/// </summary>
public class Serializer
{
	/// <summary>
	/// The items of the profile that was read.
	/// </summary>
	public List<PItem> PItems;

	[ProtoBuf.ProtoContract]
	class Profile
	{
		[ProtoBuf.ProtoMember(1, AsReference = true)]
		public List<PItem> items = new List<PItem>();
	}

	/// <summary>
	/// Vectors are saved by their coordinates, and the slots of a bag and of the PvP opponents keep
	/// their places, empty ones too.
	/// </summary>
	static Serializer()
	{
		RuntimeTypeModel.Default.Add(typeof(Vector3), false).Add("x", "y", "z");
		RuntimeTypeModel.Default[typeof(Bag)][1].SupportNull = true;
		RuntimeTypeModel.Default[typeof(PPlayer)][10].SupportNull = true;
	}

	/// <summary>
	/// Every item in the registry, each told first that it is being saved.
	/// </summary>
	public static string SerializePlayer()
	{
		var profile = new Profile { items = PItem.GetAll<PItem>() };
		foreach(PData item in PItem.GetAll<PData>(profile.items))
			item.OnSave();
		using(var stream = new MemoryStream())
		{
			ProtoBuf.Serializer.Serialize(stream, profile);
			return Convert.ToBase64String(stream.ToArray());
		}
	}

	/// <summary>
	/// Reads a profile; its items join the registry. With current set, its player becomes the
	/// current one, as for the player's own profile; another player's profile leaves it be.
	/// </summary>
	public static Serializer DeserializePlayer(string profile, bool current)
	{
		Profile read;
		using(var stream = new MemoryStream(Convert.FromBase64String(profile)))
			read = ProtoBuf.Serializer.Deserialize<Profile>(stream);
		foreach(PData item in PItem.GetAll<PData>(read.items))
			item.OnLoad();
		if(current)
			PPlayer.current = PItem.GetAll<PPlayer>(read.items)[0];
		return new Serializer { PItems = read.items };
	}
}
