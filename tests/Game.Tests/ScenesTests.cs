/*
 * Loads scenes from the city through Static.LoadScene.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Each scene loads from the city through Static.LoadScene, as the game changes scenes.
/// </summary>
public class ScenesTests : Scene
{
	/// <summary>
	/// Waits four seconds of engine time for the load, checks the level name, and returns the scene
	/// manager as the expected type.
	/// </summary>
	T Load<T>(string scene) where T : SceneManager
	{
		StartGame();
		Static.instance.LoadScene(new SceneParam { sceneName = scene });
		Engine.Run(4f);
		Assert.Equal(scene, Application.loadedLevelName);
		return Assert.IsType<T>(Static.instance.sManager);
	}

	[Fact]
	public void PvPLoadsWithoutTheServer()
	{
		// The server URL is set only for this test. It is cleared before the last assertion, so a
		// failing assertion can't leave it set for other tests.
		DataTransfer.serverUrl = "http://127.0.0.1:1";
		Load<PvPSManager>("PvPScene");
		Assert.IsType<PvPUManager>(Static.instance.uManager);
		// Polls the log for an attack line. It takes at most 500 steps with a 10 ms real-time
		// sleep each, so the wait is bounded at about five seconds plus step time.
		for(int i = 0; i < 500 && !log.ToString().Contains("Attack: "); i++)
		{
			Engine.Step();
			System.Threading.Thread.Sleep(10);
		}
		DataTransfer.serverUrl = null;
		Assert.Contains("Attack: ", log.ToString());
	}
}
