/*
 * Fixed-capacity storage of PArt entries, serialized by protobuf-net with constructors skipped, so
 * the art array may come back null or with any length. Both crystalCount and packCrystal first
 * normalize the array to exactly artLimit slots through fixSize. fixSize packs the non-null
 * entries to the front, drops anything past slot 15, and pads the rest with nulls. For example,
 * the six-slot array that PHero.OnLoad creates grows to fifteen slots on first use.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.Linq;

[ProtoContract(SkipConstructor=true)]
public class Bag {

	public const int artLimit = 15;

	[ProtoMember(1)]
	public PArt[] art;
	
	public int crystalCount {
		get
		{
			if(art == null || art.Length != artLimit)
				fixSize();
			
			int count = 0;
			for(int i=0; i<art.Length; i++)
			{
				if(art[i] != null)
					count++;
			}
			
			return count;
		}
	}
	
	/// <summary>
	/// A place at or above artLimit fails. A negative or occupied place falls back to the first
	/// empty slot. The method returns false only when no slot is free.
	/// </summary>
	public bool packCrystal(PArt crystal, int place = -1)
	{
		if(art == null || art.Length != artLimit)
			fixSize();
		
		if(place >= artLimit)
			return false;
		
		if(place >= 0 && art[place] == null)
		{
			art[place] = crystal;
			return true;
		}
		else
		{
			for(int i=0; i<art.Length; i++)
			{
				if(art[i] == null)
				{
					art[i] = crystal;
					return true;
				}
			}
		}
		return false;
	}
	
	void fixSize()
	{
		var newArts = new List<PArt>();
		if(art != null)
		{
			for(int i=0; i<art.Length && i < artLimit; i++)
			{
				if(art[i] != null)
					newArts.Add(art[i]);
			}
		}
		
		while(newArts.Count < artLimit)
			newArts.Add(null);
		
		art = newArts.ToArray();
	}
}
