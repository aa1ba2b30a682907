/*
 * Covers the game start: the city the profile describes, quitting, and saving on quit or on a
 * scene change. It also covers camera pan and zoom limits, tapping buildings, popups blocking
 * input, kept sound settings, and the resource and progress text that Look reads.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : Scene
{
	[Fact]
	public void StartOpensTheCityOfTheProfileAndQuitsOnConfirmation()
	{
		StartGame();
		Assert.Equal("NewCity", Application.loadedLevelName);
		// Each PBuilding in the profile must have a unit in the city.
		Assert.Equal(PItem.GetAll<PBuilding>().Count, CityBuilding.buildingList.Count);
		Assert.All(PItem.GetAll<PBuilding>(), b => Assert.NotNull(b.unit));
		CityTests.Buy(115);
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(0.2f);

		// Escape only asks for confirmation. The game quits on the popup's confirm, not on the
		// key.
		Input.PressKey(KeyCode.Escape);
		Engine.Step();
		Assert.False(Engine.quitting);
		Press("PopupGUI.Confirm");
		Assert.True(Engine.quitting);
		// The profile is saved as the game quits.
		Restart();
		// The building bought just before quitting is in the restarted profile, so quitting saved
		// it.
		Assert.Contains(PItem.GetAll<PBuilding>(), b => b.id == 115);
	}

	[Fact]
	public void SceneChangeSavesTheProfileThatTheNextRunLoads()
	{
		StartGame();
		Production.SetResource(ResourceType.Gem, 77);
		Assert.Equal("Explore Music", AudioController.playingMusic);
		Static.instance.LoadScene(new SceneParam { sceneName = "BattleNextGen" });
		Engine.Run(4f);
		// Changing scene writes profile.dat before the new scene runs.
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "profile.dat")));
		Assert.Equal("BattleNextGen", Application.loadedLevelName);
		Assert.IsType<BattleSManager>(Static.instance.sManager);
		Assert.Equal("Battle Music", AudioController.playingMusic);

		Restart();
		Assert.Equal(77, PPlayer.resources[ResourceType.Gem]);
	}

	[Fact]
	public void PanAndZoomStayInTheTownsBoundsAndATapSelectsABuilding()
	{
		StartGame();
		Camera camera = Camera.main;
		Vector3 before = camera.transform.position;
		// Drags from (100,100) to (1200,700) with the button held, and the camera must move.
		Input.SetMouse(new Vector3(100f, 100f, 0f), true);
		Engine.Step();
		Input.SetMouse(new Vector3(1200f, 700f, 0f), true);
		Engine.Run(0.5f);
		Input.SetMouse(new Vector3(1200f, 700f, 0f), false);
		Assert.NotEqual(before, camera.transform.position);
		Engine.Run(10f);
		// After ten seconds the ground point 50 units along the camera's forward axis must be back
		// inside the scene bounds.
		Vector3 ground = camera.transform.position + camera.transform.forward * 50f;
		Assert.InRange(ground.x, Static.sceneBounds.min.x, Static.sceneBounds.max.x);
		Assert.InRange(ground.z, Static.sceneBounds.min.z, Static.sceneBounds.max.z);

		// The scroll axis is reset to 0 after one step, so the zoom gets one input instead of
		// zooming again every frame.
		Input.SetAxis("Mouse ScrollWheel", 1f);
		Engine.Step();
		Input.SetAxis("Mouse ScrollWheel", 0f);
		Engine.Run(2f);
		Assert.InRange(camera.orthographicSize, GameCamera.minSize, 5f);

		CityBuilding castle = (CityBuilding)Production.castle.unit;
		Host.Tap(Camera.main.WorldToScreenPoint(castle.centerPosition));
		Assert.Same(castle, GUIManager.instance.currentBuilding);
	}

	[Fact]
	public void AShownPopupTakesThePressesAndTapsThatItCovers()
	{
		StartGame();
		Vector3 castle = Camera.main.WorldToScreenPoint(((CityBuilding)Production.castle.unit).centerPosition);
		Press("PopupGUI.ShowSettings");
		// While the settings popup is open, a press on a button it covers fails, and Look doesn't
		// list that button.
		Assert.False(Host.Press("GUIManager.ShowShopMenu"));
		Assert.DoesNotContain("GUIManager.ShowShopMenu", Look());
		// A tap on the castle under the popup selects nothing.
		Host.Tap(castle);
		Assert.Null(GUIManager.instance.currentBuilding);

		Press("PopupGUI.Cancel");
		// After cancelling, one second is run before the same tap selects the castle.
		Engine.Run(1f);
		Host.Tap(castle);
		Assert.Same(Production.castle.unit, GUIManager.instance.currentBuilding);
	}

	[Fact]
	public void SoundSettingsAreKeptForTheNextRun()
	{
		StartGame();
		Assert.Equal(1f, AudioController.GetCategoryVolume("Music"));
		Press("PopupGUI.ShowSettings");
		// Turning music off sets the Music volume to 0 and stops the playing track. After a
		// restart the setting is kept, and SFX stays at 1.
		Press("PopupGUI.ToggleMusic");
		Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
		Assert.Null(AudioController.playingMusic);

		Restart();
		Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
		Assert.Equal(1f, AudioController.GetCategoryVolume("SFX"));
	}

	[Fact]
	public void LookReadsTheGoldThatABuildingCostsAndItsTimeLeft()
	{
		StartGame();
		Assert.Contains("text cityResourceBars  Wood \"100\" Stone \"100\" Iron \"50\" Gold \"500\"", Look());
		CityTests.Buy(115);
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(1f);
		string screen = Look();
		// Buying that building took 50 wood and 50 gold. After one second the progress label shows
		// 59s left.
		Assert.Contains("text cityResourceBars  Wood \"50\" Stone \"100\" Iron \"50\" Gold \"450\"", screen);
		Assert.Contains("text FloatingProgress Sawmill 1  \"59s\"", screen);
	}
}
