/*
 * Checks building windows. A tap selects a building, and BuildingInteract opens its window.
 * ScrollMenu.CloseButton closes it. The info views show only what their building or unit has.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WindowTests : Scene
{
	/// <summary>
	/// Taps the centre of the first barrack's unit, opens its window and returns it for the
	/// caller's checks.
	/// </summary>
	static Barrack TapBarrack()
	{
		Barrack barrack = (Barrack)PItem.GetAll<PBarrack>()[0].unit;
		Host.Tap(Camera.main.WorldToScreenPoint(barrack.centerPosition));
		Press("GUIManager.BuildingInteract");
		return barrack;
	}

	[Fact]
	public void ABuildingsWindowShowsAndHidesWithItsToggle()
	{
		StartGame();
		Barrack barrack = TapBarrack();
		Assert.Same(barrack, Window.currentBuilding);
		Assert.True(GUIManager.inBarrack);
		Press("ScrollMenu.CloseButton");
		Assert.False(GUIManager.inBarrack);
	}

	[Fact]
	public void AnInfoWindowShowsOnlyWhatItsBuildingOrUnitHas()
	{
		StartGame();
		TapBarrack();
		Press(GUIBarrackWindow.instance.aUnitIcons.list[0], "infoButton");
		// The first unit's info shows its laboratory requirement.
		Assert.Contains("\"Needs laboratory level 1\"", Look());
		Press("ScrollMenu.CloseButton");
		// The castle's window shows the buildings that its next level allows, and no hint.
		CityTests.Tap(Production.castle.unit as CityBuilding);
		Press("GUIManager.BuildingInteract");
		string castle = Look();
		Assert.Contains("BuildingIcon", castle);
		// The castle's window lists building icons and shows no requirement line.
		Assert.DoesNotContain("Needs", castle);
		Press("ScrollMenu.CloseButton");
		CityTests.Tap(PItem.GetAll<PBarrack>()[0].unit as CityBuilding);
		// BuildingInfo, unlike BuildingInteract, opens the barrack's info, which has no building
		// icons.
		Press("GUIManager.BuildingInfo");
		Assert.DoesNotContain("BuildingIcon", Look());
	}
}
