using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One episode of the story map: its islands in path order and its random map.
/// </summary>
[Serializable]
public class MapEpisode
{
	/// <summary>
	/// Localization key of the episode title.
	/// </summary>
	public string name;
	public GameObject mapPrefab;
	public string randomSceneName;
	public List<PathNode> pathNodes = new List<PathNode>();

	/// <summary>
	/// One island on the episode's path: its scene and its token price.
	/// </summary>
	[Serializable]
	public class PathNode
	{
		public string sceneName;
		public int navPrice;
	}
}
