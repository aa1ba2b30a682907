using System;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// The saved player: resources, unit and spell grades, story progress, scenarios, tutorials and
/// PvP opponents. The static members read and write the current player, the one whose profile was
/// loaded as the player's own.
/// </summary>
[ProtoContract]
public class PPlayer : PData {

	public static PPlayer current;

	[ProtoMember(1)]
	public Dictionary<ResourceType, int> _resources = new Dictionary<ResourceType, int>();

	[ProtoMember(2)]
	public Dictionary<int, int> _unitGrades = new Dictionary<int, int>();

	[ProtoMember(3, IsRequired = true)]
	public bool _man = true;

	[ProtoMember(4)]
	public string _name;

	[ProtoMember(5)]
	public Bag _bag = new Bag();

	[ProtoMember(6)]
	public Dictionary<int, int> _episodeProgress = new Dictionary<int, int>();

	[ProtoMember(7)]
	public Dictionary<string, PScenario> _savedScenarios = new Dictionary<string, PScenario>();

	[ProtoMember(8)]
	public Dictionary<string, double> _scenariosUnlock = new Dictionary<string, double>();

	[ProtoMember(9)]
	public Dictionary<TutorialLines, bool> _tutorialComplete = new Dictionary<TutorialLines, bool>();

	/// <summary>
	/// Opponent slots may be empty; a slot's index is its meaning.
	/// </summary>
	[ProtoMember(10)]
	public PvpInfo[] _pvpEnemies;

	/// <summary>
	/// Ticks of the time when this player started, from the default profile.
	/// </summary>
	[ProtoMember(11)]
	public long firstVisit;

	public static Dictionary<ResourceType, int> resources { get { return current._resources; } }
	public static Dictionary<int, int> unitGrades { get { return current._unitGrades; } }
	public static bool man { get { return current._man; } set { current._man = value; } }
	public static string name { get { return current._name; } set { current._name = value; } }
	public static Bag bag { get { return current._bag; } }
	public static Dictionary<int, int> episodeProgress { get { return current._episodeProgress; } }
	public static Dictionary<string, PScenario> savedScenarios { get { return current._savedScenarios; } }
	public static Dictionary<string, double> scenariosUnlock { get { return current._scenariosUnlock; } }
	public static Dictionary<TutorialLines, bool> tutorialComplete { get { return current._tutorialComplete; } }
	public static PvpInfo[] pvpEnemies { get { return current._pvpEnemies; } set { current._pvpEnemies = value; } }

	/// <summary>
	/// The grade of a unit or spell by its data ID; one until it is upgraded.
	/// </summary>
	public static int getLevel(int id)
	{
		int level;
		return unitGrades.TryGetValue(id, out level) ? level : 1;
	}

	public static void setLevel(int id, int level)
	{
		unitGrades[id] = level;
	}

	public static DateTime GetFirstVisitDate()
	{
		return new DateTime(current.firstVisit);
	}
}
