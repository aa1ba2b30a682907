using System;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Base of every profile item, and the registry of the live ones, as Item is for the game data.
/// An item joins the registry when it is created or read back from a profile.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(PData))]
public class PItem
{
	static List<PItem> allItems = new List<PItem>();

	public PItem()
	{
		allItems.Add(this);
	}

	/// <summary>
	/// Items that the serializer makes without their constructor join here.
	/// </summary>
	[ProtoAfterDeserialization]
	void OnDeserialized()
	{
		if(!allItems.Contains(this))
			allItems.Add(this);
	}

	/// <summary>
	/// Matches the exact type and all subclasses, so GetAll&lt;PBuilding&gt;() returns every
	/// building profile.
	/// </summary>
	public static List<T> GetAll<T>() where T : PItem
	{
		return GetAll<T>(allItems);
	}

	public static List<T> GetAll<T>(List<PItem> source) where T : PItem
	{
		var list = new List<T>();
		foreach(PItem item in source)
		{
			if(item is T)
				list.Add((T)item);
		}
		return list;
	}

	public static void Remove(PItem item)
	{
		allItems.Remove(item);
	}

	/// <summary>
	/// Replaces the list, as Item.RemoveAll does, before another profile is read.
	/// </summary>
	public static void RemoveAll()
	{
		allItems = new List<PItem>();
	}
}
