using UnityEngine;
using Xunit;

/// <summary>
/// Each scene loads from the city through Static.LoadScene, as the game changes scenes.
/// </summary>
public class ScenesTests : Scene
{
	T Load<T>(string scene) where T : SceneManager
	{
		StartGame();
		Static.instance.LoadScene(new SceneParam { sceneName = scene });
		Engine.Run(4f);
		Assert.Equal(scene, Application.loadedLevelName);
		return Assert.IsType<T>(Static.instance.sManager);
	}

	[Fact]
	public void ExploreGeneratesTheIslandAndTheHeroWalksOnIt()
	{
		ExploreSManager explore = Load<ExploreSManager>("ExploreNextGen");
		Assert.IsType<ExploreUManager>(Static.instance.uManager);
		Assert.Same(explore.champion, explore.hero);
		Assert.NotEmpty(explore.map.battles);
		Assert.All(explore.map.battles, b => Assert.Equal("BattleNextGen", b.levelName));
		Assert.NotEmpty(explore.map.loot);

		Vector3 target = new Vector3(4f, 0f, 0f);
		explore.hero.MoveToPoint(target);
		Engine.Run(4f);
		Assert.True((explore.hero.transform.position - target).magnitude < 0.5f, explore.hero.transform.position.ToString());
	}

	[Fact]
	public void BattleHoldsTheEnemysCamp()
	{
		BattleSManager battle = Load<BattleSManager>("BattleNextGen");
		Assert.NotNull(battle.spawner);
		var units = Assert.IsType<BattleUManager>(Static.instance.uManager);
		Assert.Equal(7, units.GetEnemies(UnitTeam.Attackers).Count);
		Assert.NotEmpty(battle.doToWin);
	}

	[Fact]
	public void PvPLoadsWithoutTheServer()
	{
		DataTransfer.serverUrl = "http://127.0.0.1:1";
		Load<PvPSManager>("PvPScene");
		Assert.IsType<PvPUManager>(Static.instance.uManager);
		for(int i = 0; i < 500 && !log.ToString().Contains("Attack: "); i++)
		{
			Engine.Step();
			System.Threading.Thread.Sleep(10);
		}
		DataTransfer.serverUrl = null;
		Assert.Contains("Attack: ", log.ToString());
	}
}
