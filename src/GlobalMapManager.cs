using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The story map: its episodes in order, and the progress (episode, level) that unlocks the
/// random maps.
/// </summary>
public class GlobalMapManager : MonoBehaviour
{
	public List<MapEpisode> episodes = new List<MapEpisode>();
	public Vector2 randomMapLock;
}
