/*
 * Process-wide registry of Item objects held in one static list shared by every subclass. Push
 * adds items without checking for duplicates, Remove drops the first occurrence, and RemoveAll
 * swaps in a new empty list. Both GetAll overloads build a new list of items whose runtime type
 * equals the requested type or derives from it. Data.GetNewID, Data.GetByID and PUnit.data all
 * search this list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Item: ScriptableObject
{
	static List<Item> allItems = new List<Item>();
	
	/// <summary>
	/// IsSubclassOf ignores implemented interfaces, so passing an interface type as T matches
	/// nothing.
	/// </summary>
	public static List<T> GetAll<T>()
	{
		var type = typeof(T);
		var newList = new List<T>();
		for(int i=0, l=allItems.Count; i<l; i++)
		{
			var currentType = allItems[i].GetType();
			if(currentType == type || currentType.IsSubclassOf(type))
				newList.Add((T)(allItems[i] as object));
		}
		return newList;
	}

	public static List<Item> GetAll(Type type)
	{
		return allItems.FindAll(itm => itm.GetType() == type || itm.GetType().IsSubclassOf(type));
	}

	public static void Push(Item item)
	{
		allItems.Add(item);
	}

	public static void Push(List<Item> items)
	{
		allItems.AddRange(items);
	}

	public static void Remove(Item item)
	{
		allItems.Remove(item);
	}

	public static void RemoveAll()
	{
		allItems = new List<Item>();
	}

}
