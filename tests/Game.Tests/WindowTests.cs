using System.Linq;
using UnityEngine;
using Xunit;

public class WindowTests : Scene
{
	static Barrack TapBarrack()
	{
		Barrack barrack = (Barrack)PItem.GetAll<PBarrack>()[0].unit;
		Host.Tap(Camera.main.WorldToScreenPoint(barrack.centerPosition));
		Host.Press("GUIManager.BuildingInteract");
		return barrack;
	}

	[Fact]
	public void ABuildingsWindowShowsAndHidesWithItsToggle()
	{
		StartGame();
		Barrack barrack = TapBarrack();
		Assert.Same(barrack, Window.currentBuilding);
		Assert.True(GUIManager.inBarrack);
		Host.Press("ScrollMenu.CloseButton");
		Assert.False(GUIManager.inBarrack);
	}

	[Fact]
	public void AUnitIconsPressReachesTheBarrackWindowsOrder()
	{
		StartGame();
		Barrack barrack = TapBarrack();
		int gold = PPlayer.resources[ResourceType.Gold];
		var icon = (UnitIcon)GUIBarrackWindow.instance.aUnitIcons.list[0];
		icon.portraitSprite.gameObject.SendMessage("OnClick");
		Assert.Single(barrack.pData.queue);
		Assert.Same(icon.ut, barrack.pData.queue[0].data);
		Assert.Equal(gold - icon.ut.hirePrice[0], PPlayer.resources[ResourceType.Gold]);
	}
}
