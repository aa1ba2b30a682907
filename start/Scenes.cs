// The start's scenes: what each scene file of the game would hold.
using System;
using UnityEngine;

public static partial class Host
{
	static void RegisterScenes()
	{
		RegisterMapPrefabs();
		Engine.RegisterScene("NewCity", BuildCity);
		Engine.RegisterScene("ExploreNextGen", BuildExplore);
		Engine.RegisterScene("ExploreTutorial", BuildFirstIsland);
		Engine.RegisterScene("ExploreCitadel", BuildCitadel);
		Engine.RegisterScene("BattleNextGen", BuildBattle);
		Engine.RegisterScene("BattleTutorial", BuildTutorialBattle);
		Engine.RegisterScene("BattleLair", BuildLair);
		Engine.RegisterScene("DefenseScene", BuildDefense);
		Engine.RegisterScene("PvPScene", BuildPvP);
	}

	/// <summary>
	/// Static with what lives through every scene: the camera, the player, the story map, the
	/// path-finding grid, production, sound and the gem store; it spawns the GUI and the pools.
	/// </summary>
	static Static BuildStatic()
	{
		GameObject go = new GameObject("Static");
		Static st = go.AddComponent<Static>();
		Set(st, "guiPrefab", Resources.Load("GUI"));
		Set(st, "poolsPrefab", Resources.Load("Pools"));

		GameObject cam = Child(go.transform, "Camera");
		cam.tag = "MainCamera";
		cam.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
		Camera camera = cam.AddComponent<Camera>();
		camera.cullingMask = ~(1 << LayerMask.NameToLayer("UI"));
		st.MainCamera = cam.AddComponent<GameCamera>();
		st.MainCamera.showApproachCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

		st.Player = Child(go.transform, "Player").AddComponent<Player>();
		st.Player.defaultProfile = newProfile;
		st.story = Child(go.transform, "Story").AddComponent<GlobalMapManager>();
		st.story.randomMapLock = new Vector2(0f, 2f);
		for(int e = 0; e < 2; e++)
		{
			var episode = new MapEpisode { name = "episode_" + (e + 1), randomSceneName = "ExploreNextGen" };
			episode.mapPrefab = Engine.RegisterPrefab("Episode " + (e + 1) + " Map", map =>
			{
				for(int level = -1; level < 3; level++)
					Child<IslandIcon>(map.GetComponent<Transform>(), "Island " + e + " " + level).levelIndex = level;
			});
			// The first episode begins and ends on islands made by hand.
			string[] scenes = e == 0 ? new[] { "ExploreTutorial", "ExploreNextGen", "ExploreCitadel" } : new[] { "ExploreNextGen", "ExploreNextGen", "ExploreNextGen" };
			for(int level = 0; level < 3; level++)
				episode.pathNodes.Add(new MapEpisode.PathNode { sceneName = scenes[level], navPrice = e * 3 + level });
			st.story.episodes.Add(episode);
		}
		st.Pathfinding = Child(go.transform, "Pathfinding").AddComponent<AstarPath>();
		Pathfinding.GridGraph grid = st.Pathfinding.astarData.gridGraph;
		// Half-cell nodes: the town's integrity check counts (islandSize + 1) * 2 nodes along an
		// island's border.
		grid.nodeSize = 0.5f;
		grid.width = grid.depth = 128;
		grid.collision.heightMask = 1 << LayerMask.NameToLayer("ground") | 1 << LayerMask.NameToLayer("edge");
		Child(go.transform, "Production").AddComponent<Production>();
		SoundManager sound = Child(go.transform, "Sound").AddComponent<SoundManager>();
		sound.exploreClipName = "Explore Music";
		sound.battleClipName = "Battle Music";
		IABController bank = Child(go.transform, "Bank").AddComponent<IABController>();
		int[] gems = { 100, 250, 600, 1500, 4000 };
		string[] prices = { "$0.99", "$1.99", "$4.99", "$9.99", "$19.99" };
		for(int i = 0; i < gems.Length; i++)
			bank.purchases[i] = new IABController.Purchase { sku = "gems_" + gems[i], price = prices[i], rubyCount = gems[i], bonusPercent = i * 5 };
		return st;
	}

	/// <summary>
	/// The ground around the islands, where buildings are dragged and the grid lies; or water, off
	/// the grid. The edge's top is level with the islands', so that a drag reads the point that its
	/// press took on the island; water lies lower, so that a tap on an island takes the island.
	/// </summary>
	static void Sea(int size, string layer = "edge")
	{
		GameObject sea = new GameObject("Sea");
		sea.layer = LayerMask.NameToLayer(layer);
		var box = sea.AddComponent<BoxCollider>();
		box.size = new Vector3(size, 0.2f, size);
		box.center = new Vector3(0f, layer == "edge" ? -0.1f : -0.3f, 0f);
	}

	static void BuildCity()
	{
		BuildStatic();
		Sea(64);
		new GameObject("Scene").AddComponent<SceneManager>();
		new GameObject("Units").AddComponent<CityUManager>();
	}
}
