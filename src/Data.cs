/*
 * Base record for all game data: a numeric ID and a max level, looked up through Item's shared
 * registry.
 */
using System;
using UnityEngine;

[Serializable]
public class Data: Item
{
	[HideInInspector]
	public int ID;

	[HideInInspector]
	public int maxLevel = 1;

	/// <summary>
	/// Scans every registered Data for the highest ID and adds one. For example, IDs 3 and 7 give
	/// 8, and an empty registry gives 1.
	/// </summary>
	public static int GetNewID()
	{
		var all = Item.GetAll<Data>();
		var id = 0;
		for(int i=0, l=all.Count; i<l; i++)
		{
			if(all[i].ID > id)
				id = all[i].ID;
		}
		id++;
		return id;

	}

	public static Data GetByID(int ID)
	{
		// Returns the first match, or null when no Data has that ID.
		return Item.GetAll<Data>().Find(x => x.ID == ID);
	}

	public int getID()
	{
		return ID;
	}

	public virtual int getMaxLevel(){
		return maxLevel;
	}
}
