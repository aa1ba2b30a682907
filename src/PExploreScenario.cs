using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

/// <summary>
/// The saved state of a generated explore island: the seed and progress it was made from, where
/// the hero stands, and which battles, roads, loot and bridges are done, index-matched to the
/// island's lists.
/// </summary>
[ProtoContract]
public class PExploreScenario : PScenario {

	[ProtoMember(1)]
	public int seed;

	[ProtoMember(2)]
	public int genEp;

	[ProtoMember(3)]
	public int genStep;

	[ProtoMember(4)]
	public Vector3 playerPos;

	[ProtoMember(5)]
	public Vector3 sidekickPos;

	[ProtoMember(6)]
	public int sceneStep;

	[ProtoMember(7)]
	public List<bool> enemies;

	[ProtoMember(8)]
	public List<AltarState> roads;

	[ProtoMember(9)]
	public List<bool> looted;

	[ProtoMember(10)]
	public List<bool> buildings;

	public PExploreScenario()
	{
		enemies = new List<bool>();
		roads = new List<AltarState>();
		looted = new List<bool>();
		buildings = new List<bool>();
	}
}
