using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lab window: lists the troop units with their grades. A unit opens its info window, where its
/// next grade is researched, and the info window returns here.
/// </summary>
public class GUILabWindow : Window
{
	public static GUILabWindow instance;

	[SerializeField] private GUIItemList unitIcons;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	public override void Show()
	{
		base.Show();

		// Removed before adding so repeated Show calls keep a single subscription.
		Production.onUnitUpgradeDone -= UnitUpgradeDone;
		Production.onUnitUpgradeDone += UnitUpgradeDone;

		GUIManager.scrollMenu.Show(false, true, false, true, null, null, Hide, null);
		RefreshLabels();
	}

	public override void Hide()
	{
		base.Hide();
		Production.onUnitUpgradeDone -= UnitUpgradeDone;
	}

	public override void RefreshLabels()
	{
		if (!Window.currentBuilding)
			return;

		GUIManager.scrollMenu.titleLabel.localize.key = "gui_lab_title";
		GUIManager.scrollMenu.titleLabel.Localize();
		GUIManager.scrollMenu.AddTitleData(Window.currentBuilding.pData.level);

		List<CityMeleeData> allUnits = Item.GetAll<CityMeleeData>();
		unitIcons.RefreshList(allUnits.Count);

		// The amount shown is the unit's grade, the player's level of that unit type.
		string format = Localization.Get("gui_lab_grade");
		for (int i = 0; i < allUnits.Count; i++)
		{
			CityMeleeData ud = allUnits[i];
			(unitIcons.list[i] as UnitIcon).SetUnitIcon(i, PPlayer.getLevel(ud.ID), ud.activIcon, ud, UnitUpgrade, UnitUpgrade, true, Player.checkProgress(ud.appear), format);
		}
	}

	void UnitUpgradeDone(int unitType)
	{
		RefreshLabels();
	}

	/// <summary>
	/// The upgrade entry: the unit's info window, which offers the next grade.
	/// </summary>
	void UnitUpgrade(CityMeleeData ud)
	{
		GUIInfoWindow.instance.returnFunc = Show;
		GUIInfoWindow.instance.Show(ud);
	}
}
