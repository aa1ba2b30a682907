using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ResourceType-to-amount map for prices, rewards and tags. Keys and values are kept in two
/// parallel lists so that the inspector can serialize them.
/// </summary>
[Serializable]
public class EnumDictionary : IEnumerable<KeyValuePair<ResourceType, int>>
{
	public List<ResourceType> keys = new List<ResourceType>();
	public List<int> values = new List<int>();

	/// <summary>
	/// Reading a missing key throws, as a Dictionary does; setting one adds it.
	/// </summary>
	public int this[ResourceType key]
	{
		get
		{
			int i = keys.IndexOf(key);
			if(i < 0)
				throw new KeyNotFoundException(key.ToString());
			return values[i];
		}
		set
		{
			int i = keys.IndexOf(key);
			if(i < 0)
			{
				keys.Add(key);
				values.Add(value);
			}
			else
			{
				values[i] = value;
			}
		}
	}

	public int Count
	{
		get { return keys.Count; }
	}

	public bool ContainsKey(ResourceType key)
	{
		return keys.Contains(key);
	}

	public IEnumerator<KeyValuePair<ResourceType, int>> GetEnumerator()
	{
		for(int i = 0; i < keys.Count; i++)
			yield return new KeyValuePair<ResourceType, int>(keys[i], values[i]);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
