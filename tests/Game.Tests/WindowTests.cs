using System.Linq;
using UnityEngine;
using Xunit;

public class WindowTests : Scene
{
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
}
