/*
 * Shows one info panel, held in the static instance, with stats, description and upgrade controls
 * for a unit, hero, spell, building, castle or artifact. The Show overloads set cityUnitData, unit
 * and mode. Show then hooks Production events and sets up the scroll menu, and RefreshLabels
 * derives the level indices, fills the lists through one helper per mode and picks a bottom-panel
 * state. Upgrade and SetToBuildingUpgrade start a pay flow that RefreshPayWindow repeats on each
 * Production tick until the static refreshPayWindowDone flag is set again. CompleteUpgrade and
 * SetToCompleteBuildingUpgrade run a similar tick-driven flow through RefreshPayTimeWindow to pay
 * for finishing a running timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIInfoWindow : Window
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the pay flow reads its toggle to tell whether the
	/// window is currently shown.
	/// </summary>
	public static GUIInfoWindow instance;

	/// <summary>
	/// Chooses the stats helper, the icon slot and which Production queue the timers and payments
	/// use; it is set by SetUnit, the Show overloads, SetToBuildingUpgrade and
	/// SetToCompleteBuildingUpgrade.
	/// </summary>
	private GUIInfoWindow.GUIInfoWindowMode mode;

	[SerializeField]
	private TweenScale iconScaleTweener;

	[SerializeField]
	private GameObject iconNode;

	[SerializeField]
	private GameObject islandIcon;

	/// <summary>
	/// Indexed 0 to 3 in RefreshLabels: Unit, Hero, Spell, then Building and Castle sharing slot 3.
	/// </summary>
	[SerializeField]
	private GameObject[] iconRoots;

	/// <summary>
	/// Indexed by the mode's ordinal, clamped to the last slot; slot 3 is the building icon whose
	/// height RefreshLabels adjusts.
	/// </summary>
	[SerializeField]
	private UI2DSprite[] icons;

	[SerializeField]
	private GUIItemList statsList;

	[SerializeField]
	private GUIItemList descriptionList;

	/// <summary>
	/// Indexed by fixed positions in the stat helpers, and by a resource type minus one for
	/// storages and mines.
	/// </summary>
	[SerializeField]
	public Sprite[] statsIcons;

	[SerializeField]
	private UILabel descriptionLabel;

	[SerializeField]
	private UILabel iconInfoLabel;

	[SerializeField]
	private UIToggle descriptionToggle;

	[SerializeField]
	private GameObject advancedButton;

	[SerializeField]
	private GameObject descriptionFold;

	/// <summary>
	/// Captured in Awake; castle mode moves the icon 35 units above this position and every other
	/// mode puts it back.
	/// </summary>
	private Vector3 originalIconPosition;

	[SerializeField]
	private TweenAlpha upgradeFoldAlphaTweener;

	[SerializeField]
	private TweenAlpha currentUpgradeFoldAlphaTweener;

	[SerializeField]
	private TweenAlpha bottomPanelAlphaTweener;

	[SerializeField]
	private TweenAlpha hintAlphaTweener;

	[SerializeField]
	private TweenPosition upgradeFoldPositionTweener;

	[SerializeField]
	private UI2DSprite[] upgradePriceIcons;

	[SerializeField]
	private UILabel[] upgradePriceLabels;

	[SerializeField]
	private UIGrid upgradePriceGrid;

	[SerializeField]
	private UI2DSprite upgradeTimeIcon;

	[SerializeField]
	private UILabel upgradeTimeLabel;

	[SerializeField]
	private UILabel waitingTimeLabel;

	[SerializeField]
	private UILabel completeUpgradeButtonLabel;

	[SerializeField]
	private UILabel hintLabel;

	[SerializeField]
	private UI2DSprite bottomPanelBackground;

	[SerializeField]
	private UI2DSprite upgradeButtonBackground;

	[SerializeField]
	private GUIItemList nextBuildingsIcons;

	[SerializeField]
	private GameObject castleFold;

	[SerializeField]
	private GameObject castleMaxedOutFold;

	[SerializeField]
	private GameObject castlePreviewFold;

	private PArt art;

	private PUnit unit;

	private CityUnitData cityUnitData;

	/// <summary>
	/// When non-null the scroll menu gets a return option; Return invokes it once and Hide clears
	/// it.
	/// </summary>
	public Window.EventHandler returnFunc;

	/// <summary>
	/// Localization key for the title, rebuilt from the ID enum name on every RefreshLabels and
	/// then suffixed by BuildingInfo.
	/// </summary>
	private string nameKey;

	private string description;

	private bool maxedOut;

	/// <summary>
	/// Zero-based index into the per-level arrays of the shown item.
	/// </summary>
	private int level;

	private int lastLevel;

	/// <summary>
	/// Equals level when maxedOut, so lookups at nextLevel stay inside the arrays.
	/// </summary>
	private int nextLevel;

	/// <summary>
	/// Resource array handed to Pay; it holds a sum when several buildings are selected at once.
	/// </summary>
	private int[] pendingPrice;

	/// <summary>
	/// customUnit, customPrice and the two callbacks come from SetToBuildingUpgrade and are cleared
	/// by UnsetBuildingUpgrade; a non-null customPrice takes the place of pendingPrice in Pay.
	/// </summary>
	private PUnit customUnit;

	private EnumDictionary customPrice;

	private Window.EventHandler customConfirmFunc;

	private Window.EventHandler customCancelFunc;

	public enum GUIInfoWindowMode
	{
		Unit,
		Hero,
		Spell,
		Building,
		Castle,
		Artifact
	}

	/// <summary>
	/// Static, so it is shared by all instances; it is false while an Upgrade or
	/// SetToBuildingUpgrade pay flow is running, and RefreshPayWindow unhooks itself from onTick
	/// once it sees true.
	/// </summary>
	private static bool refreshPayWindowDone = true;

	private void Awake()
	{
		GUIInfoWindow.instance = this;
		this.originalIconPosition = this.iconNode.transform.localPosition;
		// Starts the list at 8 entries; RefreshCastleLabels resizes it later.
		this.nextBuildingsIcons.RefreshList(8);
	}

	private void OnDestroy()
	{
		GUIInfoWindow.instance = null;
	}

	/// <summary>
	/// Hooks the tick to the waiting-time label and both upgrade-done events to the CompleteRefresh
	/// overloads.
	/// </summary>
	private void Subscribe()
	{
		Production.onTick += new Production.EventHandler(this.RefreshWaitingTimeLabel);
		Production.onUnitUpgradeDone += new Production.IntEventHandler(this.CompleteRefresh);
		Production.onBuildingUpgradeDone += new Production.BuildingEventHandler(this.CompleteRefresh);
	}

	/// <summary>
	/// Removing a delegate that is not subscribed does nothing, so this is harmless before
	/// Subscribe.
	/// </summary>
	private void Unsubscribe()
	{
		Production.onTick -= new Production.EventHandler(this.RefreshWaitingTimeLabel);
		Production.onUnitUpgradeDone -= new Production.IntEventHandler(this.CompleteRefresh);
		Production.onBuildingUpgradeDone -= new Production.BuildingEventHandler(this.CompleteRefresh);
	}

	/// <summary>
	/// The IDs 84 and 85 are tested first, so they get Hero mode even if their data is also
	/// CityMeleeData. If no case matches, mode keeps its previous value.
	/// </summary>
	private void SetUnit()
	{
		if (this.cityUnitData.ID == 84 || this.cityUnitData.ID == 85)
		{
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Hero;
		}
		else if ((this.cityUnitData as CityMeleeData) != null)
		{
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Unit;
		}
		else if ((this.cityUnitData as CitySpellData) != null)
		{
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Spell;
		}
		else if ((this.cityUnitData as CityBuildingData) != null)
		{
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Building;
		}
	}

	public void Show(int id)
	{
		// List.Find returns the first entry with this ID, or null when none matches.
		this.Show(Item.GetAll<CityUnitData>().Find((CityUnitData d) => d.ID == id));
	}

	/// <summary>
	/// The artifact argument is not stored; with cityUnitData cleared, RefreshLabels takes the
	/// artifact branch and never reads unit data.
	/// </summary>
	public void Show(PArt a)
	{
		this.unit = null;
		this.cityUnitData = null;
		this.mode = GUIInfoWindow.GUIInfoWindowMode.Artifact;
		this.Show();
	}

	public void Show(CityUnitData unit)
	{
		this.unit = null;
		this.cityUnitData = unit;
		this.SetUnit();
		this.Show();
	}

	/// <summary>
	/// With forceMode the caller's mode is used as given; otherwise SetUnit derives it from the
	/// unit's data and the mode argument is ignored.
	/// </summary>
	public void Show(PUnit unit, bool forceMode = false, GUIInfoWindow.GUIInfoWindowMode mode = GUIInfoWindow.GUIInfoWindowMode.Unit)
	{
		this.unit = unit;
		this.cityUnitData = (unit.data as CityUnitData);
		if (forceMode)
		{
			this.mode = mode;
		}
		else
		{
			this.SetUnit();
		}
		this.Show();
	}

	public override void Show()
	{
		// Unsubscribing first keeps a single set of handlers when Show runs while the window is
		// already open.
		this.Unsubscribe();
		this.Subscribe();
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Unit)
		{
			// The first argument goes with the prev/next handlers: units and spells always get
			// them, heroes only when more than one hero camp exists, and the other modes pass
			// false with null handlers.
			GUIManager.scrollMenu.Show(true, true, this.returnFunc != null, true, new ScrollMenu.EventHandler(this.ShowPrevUnit), new ScrollMenu.EventHandler(this.ShowNextUnit), new ScrollMenu.EventHandler(this.Hide), new ScrollMenu.EventHandler(this.Return));
		}
		else if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Hero)
		{
			GUIManager.scrollMenu.Show(PItem.GetAll<PHeroCamp>().Count > 1, true, this.returnFunc != null, true, new ScrollMenu.EventHandler(this.ShowPrevHero), new ScrollMenu.EventHandler(this.ShowNextHero), new ScrollMenu.EventHandler(this.Hide), new ScrollMenu.EventHandler(this.Return));
		}
		else if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Spell)
		{
			GUIManager.scrollMenu.Show(true, true, this.returnFunc != null, true, new ScrollMenu.EventHandler(this.ShowPrevSpell), new ScrollMenu.EventHandler(this.ShowNextSpell), new ScrollMenu.EventHandler(this.Hide), new ScrollMenu.EventHandler(this.Return));
		}
		else
		{
			GUIManager.scrollMenu.Show(false, true, this.returnFunc != null, true, null, null, new ScrollMenu.EventHandler(this.Hide), new ScrollMenu.EventHandler(this.Return));
		}
		// Resetting before playing restarts the icon pop-in on every Show, even if the previous
		// tween had not finished.
		this.iconScaleTweener.ResetToBeginning();
		this.iconScaleTweener.PlayForward();
		base.Show();
	}

	/// <summary>
	/// Runs the return callback at most once and clears it; unlike Hide it does not call base.Hide
	/// or reset the description toggle.
	/// </summary>
	public void Return()
	{
		this.Unsubscribe();
		if (this.returnFunc != null)
		{
			this.returnFunc();
			this.returnFunc = null;
		}
		this.returnFunc = null;
		this.ResetBottomPanel();
	}

	public override void Hide()
	{
		this.Unsubscribe();
		// Puts the description toggle back on, so the next Show starts on the description side.
		this.descriptionToggle.value = true;
		this.returnFunc = null;
		this.ResetBottomPanel();
		base.Hide();
	}

	public override void RefreshLabels()
	{
		// Does nothing while the window's toggle is off.
		if (!this.toggle.value)
		{
			return;
		}
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Artifact)
		{
			this.RefreshArtifactLabels();
			return;
		}
		// nameKey and description both start as the ID's enum name; the mode helpers override or
		// suffix them.
		this.nameKey = ((ID)this.cityUnitData.ID).ToString();
		this.description = ((ID)this.cityUnitData.ID).ToString();
		// Without an instance the player's level minus one is used, so getLevel returning 3 gives
		// index 2; with an instance unit.level is used directly.
		this.level = ((this.unit == null) ? (PPlayer.getLevel(this.cityUnitData.ID) - 1) : this.unit.level);
		this.lastLevel = this.cityUnitData.maxLevel - 1;
		// Buildings and castles take one more off, so a building whose level value is 3 reads
		// index 2 of its arrays.
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Building || this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle)
		{
			this.level--;
		}
		// With maxLevel 5, lastLevel is 4: level 4 is maxed and nextLevel stays 4, while level 2
		// gives nextLevel 3.
		this.maxedOut = (this.lastLevel == this.level);
		this.nextLevel = ((!this.maxedOut) ? (this.level + 1) : this.level);
		// Used only below to prefer the melee main image for the icon.
		MeleeData meleeData = this.cityUnitData.data as MeleeData;
		switch (this.mode)
		{
		case GUIInfoWindow.GUIInfoWindowMode.Unit:
			this.UnitInfo();
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Spell:
			this.SpellInfo();
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Hero:
			this.HeroInfo();
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Building:
		case GUIInfoWindow.GUIInfoWindowMode.Castle:
			this.BuildingInfo();
			break;
		default:
			this.statsList.RefreshList(0);
			break;
		}
		// Applied after the helpers so their description keys take effect.
		this.descriptionLabel.localize.key = this.description;
		this.descriptionLabel.Localize();
		// Localizing loads the title template, which non-castle modes then format with the name
		// and the one-based level; castles show only the name.
		GUIManager.scrollMenu.titleLabel.localize.key = "gui_unitinfo_title";
		GUIManager.scrollMenu.titleLabel.Localize();
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle)
		{
			GUIManager.scrollMenu.titleLabel.text = Localization.Get(this.nameKey);
		}
		else
		{
			GUIManager.scrollMenu.titleLabel.text = string.Format(GUIManager.scrollMenu.titleLabel.text, Localization.Get(this.nameKey), this.level + 1);
		}
		NGUITools.SetActive(this.advancedButton, this.mode == GUIInfoWindow.GUIInfoWindowMode.Unit || this.mode == GUIInfoWindow.GUIInfoWindowMode.Spell || this.mode == GUIInfoWindow.GUIInfoWindowMode.Hero);
		NGUITools.SetActive(this.iconInfoLabel.transform.parent.gameObject, this.mode == GUIInfoWindow.GUIInfoWindowMode.Unit || this.mode == GUIInfoWindow.GUIInfoWindowMode.Spell);
		NGUITools.SetActive(this.iconRoots[0], this.mode == GUIInfoWindow.GUIInfoWindowMode.Unit);
		NGUITools.SetActive(this.iconRoots[1], this.mode == GUIInfoWindow.GUIInfoWindowMode.Hero);
		NGUITools.SetActive(this.iconRoots[2], this.mode == GUIInfoWindow.GUIInfoWindowMode.Spell);
		NGUITools.SetActive(this.iconRoots[3], this.mode == GUIInfoWindow.GUIInfoWindowMode.Building || this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle);
		NGUITools.SetActive(this.islandIcon, this.mode == GUIInfoWindow.GUIInfoWindowMode.Building);
		NGUITools.SetActive(this.castleFold, this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle);
		NGUITools.SetActive(this.descriptionFold, this.mode != GUIInfoWindow.GUIInfoWindowMode.Castle);
		NGUITools.SetActive(this.castleMaxedOutFold, this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle && this.maxedOut);
		NGUITools.SetActive(this.castlePreviewFold, this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle && !this.maxedOut);
		this.iconNode.transform.localPosition = ((this.mode != GUIInfoWindow.GUIInfoWindowMode.Castle) ? this.originalIconPosition : (this.originalIconPosition + Vector3.up * 35f));
		// With the ordinal clamped, any mode past the array's end shares the last slot; the melee
		// main image is used when the data is MeleeData, otherwise activIcon.
		this.icons[Mathf.Min((int)this.mode, this.icons.Length - 1)].sprite2D = ((!(meleeData != null)) ? this.cityUnitData.activIcon : meleeData.mainImage);
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Building || this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle)
		{
			// Height follows the sprite's aspect ratio: extents of 1 by 2 (x by y) and a width of
			// 100 give a height of 200.
			UI2DSprite buildingIcon = this.icons[3];
			float aspectRatio = buildingIcon.sprite2D.bounds.extents.y / buildingIcon.sprite2D.bounds.extents.x;
			buildingIcon.height = (int)((float)buildingIcon.width * aspectRatio);
		}
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle)
		{
			this.RefreshCastleLabels();
		}
		// These defaults, which Hero mode keeps, leave no upgrade button and no hint, so the
		// bottom panel is hidden.
		bool upgrading = false;
		bool noUpgradeButton = true;
		bool requirementMet = false;
		string hint = string.Empty;
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Unit)
		{
			CityMeleeData cityMeleeData = this.cityUnitData as CityMeleeData;
			// upgrading marks an upgrade of this item already running, requirementMet that the
			// requirement is met, and noUpgradeButton that no upgrade button should be shown.
			upgrading = (Production.labs != null && Production.labIsBusy && this.cityUnitData.ID == (int)Production.labs.queuedUpgrade.Key);
			// Unlocked when the player's progress reaches the unit's appear value; the lab-level
			// hint is only shown for unlocked, non-maxed units.
			bool unlocked = Player.checkProgress(cityMeleeData.appear);
			// When maxed out nextLevel equals level, so levelReq is still read inside its bounds.
			requirementMet = (unlocked && Production.labs != null && cityMeleeData.levelReq[this.nextLevel] <= Production.labs.level);
			noUpgradeButton = (this.maxedOut || !unlocked || !requirementMet);
			if (!requirementMet && unlocked && !this.maxedOut)
			{
				hint = string.Format(Localization.Get("gui_info_hint_labreq"), cityMeleeData.levelReq[this.nextLevel]);
			}
		}
		else if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Building || this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle)
		{
			PBuilding pBuilding = this.unit as PBuilding;
			upgrading = Production.BuildingIsCurrentlyUpgrading(pBuilding);
			requirementMet = Production.BuildingUpgradeIsAvailable(pBuilding);
			noUpgradeButton = (this.maxedOut || !requirementMet);
			if (!requirementMet && !upgrading && !this.maxedOut)
			{
				// For the castle the hint gets its level halved plus one, so level 5 gives 3;
				// other buildings show levelReq at nextLevel.
				if (pBuilding.data.getID() == (int)ID.Building_T1_Castle)
				{
					hint = string.Format(Localization.Get("gui_info_hint_episodereq"), pBuilding.level / 2 + 1);
				}
				else
				{
					hint = string.Format(Localization.Get("gui_info_hint_castlereq"), (pBuilding.data as CityBuildingData).levelReq[this.nextLevel]);
				}
			}
		}
		else if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Spell)
		{
			CitySpellData citySpellData = this.cityUnitData as CitySpellData;
			bool spellAvailable = Player.SpellIsAvailable(citySpellData);
			// Needs the spell to be available and the mage tower level to reach levelReq at
			// nextLevel.
			requirementMet = (spellAvailable && citySpellData.levelReq[this.nextLevel] <= Production.mageTower.level);
			upgrading = (Production.mageTower != null && Production.mageTowerIsBusy && this.cityUnitData.ID == (int)Production.mageTower.queuedUpgrade.Key);
			noUpgradeButton = (this.maxedOut || !requirementMet);
			if (!requirementMet && !upgrading && !this.maxedOut)
			{
				// While the spell is not available yet, the hint shows the first level's
				// requirement at index 0 instead of nextLevel.
				hint = string.Format(Localization.Get("gui_info_hint_magetowerreq"), citySpellData.levelReq[(!spellAvailable) ? 0 : this.nextLevel]);
			}
		}
		// With several buildings selected, every one whose upgrade is available adds its price at
		// index current.level, starting from five zeros; otherwise the single item's price at
		// nextLevel is used.
		if (GUIManager.instance.currentBuildings.Count > 1)
		{
			this.pendingPrice = new int[5];
			foreach (CityBuilding current in GUIManager.instance.currentBuildings)
			{
				if (Production.BuildingUpgradeIsAvailable(current.pData))
				{
					this.pendingPrice = Production.Add(this.pendingPrice, Production.ResourceDictionaryToArray(current.data.price[current.level]));
				}
			}
		}
		else
		{
			this.pendingPrice = Production.ResourceDictionaryToArray(this.cityUnitData.price[this.nextLevel]);
		}
		// Four panel states: everything hidden, hint only, the upgrade fold with price and time,
		// or the running-upgrade fold.
		if (noUpgradeButton)
		{
			if (string.IsNullOrEmpty(hint))
			{
				this.SetBottomPanel(false, false, false, false);
			}
			else
			{
				this.hintLabel.text = hint;
				this.SetBottomPanel(true, false, false, true);
			}
		}
		else
		{
			this.SetBottomPanel(true, !upgrading, upgrading, false);
			if (!upgrading)
			{
				GUIManager.BuildResourceList(this.pendingPrice, this.upgradePriceIcons, this.upgradePriceLabels, this.upgradePriceGrid);
				// The per-level building time is scaled by 60 before BuildRequiredTimeLabel
				// formats it.
				this.upgradeTimeLabel.text = GUIManager.BuildRequiredTimeLabel(this.cityUnitData.buildingTime[this.nextLevel] * 60);
			}
		}
	}

	/// <summary>
	/// Empties both lists and hides the bottom panel; artifacts show no stats.
	/// </summary>
	private void RefreshArtifactLabels()
	{
		MonoBehaviour.print("RefreshArtifactLabels");
		this.statsList.RefreshList(0);
		this.descriptionList.RefreshList(0);
		this.SetBottomPanel(false, false, false, false);
	}

	/// <summary>
	/// Lists every building whose copyRequire count rises between the current castle level and the
	/// next one, with the size of the rise: counts of 1 and 3 give an icon labelled 2. The list
	/// grows by one entry for each match.
	/// </summary>
	private void RefreshCastleLabels()
	{
		int count = 0;
		this.nextBuildingsIcons.RefreshList(0);
		List<CityBuildingData> all = Item.GetAll<CityBuildingData>();
		int castleLevel = Production.castleLevel;
		for (int i = 0; i < all.Count; i++)
		{
			// Reads index castleLevel + 1, so each copyRequire array must go one past the current
			// castle level.
			if (all[i].copyRequire[castleLevel] < all[i].copyRequire[castleLevel + 1])
			{
				count++;
				this.nextBuildingsIcons.RefreshList(count);
				(this.nextBuildingsIcons.list[count - 1] as BuildingIcon).Set(count, all[i].activIcon, all[i].copyRequire[castleLevel + 1] - all[i].copyRequire[castleLevel]);
			}
		}
	}

	private void ResetBottomPanel()
	{
		this.ResetTweener(this.bottomPanelAlphaTweener);
		this.ResetTweener(this.upgradeFoldPositionTweener);
		this.ResetTweener(this.upgradeFoldAlphaTweener);
		this.ResetTweener(this.currentUpgradeFoldAlphaTweener);
		this.ResetTweener(this.hintAlphaTweener);
	}

	/// <summary>
	/// Playing forward and then resetting leaves the tween at its start state and the object
	/// inactive, so the next SetFold fades in from the beginning.
	/// </summary>
	private void ResetTweener(UITweener tweener)
	{
		tweener.PlayForward();
		tweener.ResetToBeginning();
		NGUITools.SetActive(tweener.gameObject, false);
	}

	/// <summary>
	/// The panel's alpha and the upgrade fold's position both follow showBottomPanel.
	/// </summary>
	private void SetBottomPanel(bool showBottomPanel, bool showUpgradeFold = false, bool showCurrentUpgradeFold = false, bool showHint = false)
	{
		this.SetFold(this.bottomPanelAlphaTweener, showBottomPanel);
		this.SetFold(this.upgradeFoldPositionTweener, showBottomPanel);
		this.SetFold(this.upgradeFoldAlphaTweener, showUpgradeFold);
		this.SetFold(this.currentUpgradeFoldAlphaTweener, showCurrentUpgradeFold);
		this.SetFold(this.hintAlphaTweener, showHint);
	}

	/// <summary>
	/// Hiding only plays the tween in reverse and leaves the object active; AlphaTweenerCallback
	/// deactivates an alpha tween's object once its value reaches zero.
	/// </summary>
	private void SetFold(UITweener tweener, bool active)
	{
		if (active)
		{
			NGUITools.SetActive(tweener.gameObject, true);
			tweener.PlayForward();
		}
		else
		{
			tweener.PlayReverse();
		}
	}

	private void UnitInfo()
	{
		CityMeleeData cityMeleeData = this.cityUnitData as CityMeleeData;
		MeleeData meleeData = cityMeleeData.data as MeleeData;
		this.nameKey = ((ID)this.cityUnitData.data.ID).ToString();
		this.description = this.nameKey + "Description";
		bool showHp = true;
		bool showDmg = true;
		bool showPrice = true;
		// All three flags are true here, so the list always gets three rows in the order health,
		// damage, price.
		int listSize = ((!showHp) ? 0 : 1) + ((!showDmg) ? 0 : 1) + ((!showPrice) ? 0 : 1);
		this.statsList.RefreshList(listSize);
		int idx = 0;
		if (showHp)
		{
			int cur = meleeData.maxHP[this.level];
			int next = (!this.maxedOut) ? meleeData.maxHP[this.nextLevel] : cur;
			int last = meleeData.maxHP[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[5], "gui_unitinfo_defense", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showDmg)
		{
			// Damage is divided by attack speed and rounded: 30 damage at attack speed 1.5 gives
			// 20.
			int cur = Mathf.RoundToInt((float)meleeData.damage[this.level] / meleeData.attackSpeed);
			int next = (!this.maxedOut) ? Mathf.RoundToInt((float)meleeData.damage[this.nextLevel] / meleeData.attackSpeed) : cur;
			int last = Mathf.RoundToInt((float)meleeData.damage[this.lastLevel] / meleeData.attackSpeed);
			// Ranged units take stat icon 7, other melee units 4.
			int imageID = (!(meleeData as RangerData != null)) ? 4 : 7;
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[imageID], "gui_unitinfo_attack", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showPrice)
		{
			int cur = cityMeleeData.hirePrice[this.level];
			int next = (!this.maxedOut) ? cityMeleeData.hirePrice[this.nextLevel] : cur;
			int last = cityMeleeData.hirePrice[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[3], "gui_unitinfo_price", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		// Localize reloads the label's template before it is formatted, so repeated refreshes do
		// not format an already formatted text.
		this.iconInfoLabel.Localize();
		this.iconInfoLabel.text = string.Format(this.iconInfoLabel.text, new object[]
		{
			"{t}",
			string.Format(Localization.Get("timeformat_m"), cityMeleeData.hireTime),
			"{g}",
			meleeData.hireRoom
		});
		this.descriptionList.RefreshList(6);
		(this.descriptionList.list[0] as StatAdvanced).Set("gui_unitinfo_productiontime", string.Format(Localization.Get("timeformat_m"), cityMeleeData.hireTime));
		(this.descriptionList.list[1] as StatAdvanced).Set("gui_unitinfo_spacerequirement", meleeData.hireRoom.ToString());
		(this.descriptionList.list[2] as StatAdvanced).Set("gui_unitinfo_movementspeed", meleeData.moveSpeed.ToString());
		(this.descriptionList.list[3] as StatAdvanced).Set("gui_unitinfo_attackspeed", meleeData.attackSpeed.ToString());
		(this.descriptionList.list[4] as StatAdvanced).Set("gui_unitinfo_attackpower", meleeData.damage[this.level].ToString());
		(this.descriptionList.list[5] as StatAdvanced).Set("gui_unitinfo_attackradius", meleeData.attackRange.ToString());
	}

	private void SpellInfo()
	{
		CitySpellData citySpellData = this.cityUnitData as CitySpellData;
		SpellData spell = citySpellData.spell;
		this.nameKey = ((ID)spell.ID).ToString();
		this.description = this.nameKey + "Description";
		// Only spell IDs 14 and 16 get a damage row and ID 13 a heal row; any other spell shows an
		// empty stats list.
		bool showDamage = spell.ID == 14 || spell.ID == 16;
		bool showHeal = spell.ID == 13;
		int listSize = (!showDamage) ? 0 : 1;
		listSize += ((!showHeal) ? 0 : 1);
		this.statsList.RefreshList(listSize);
		int idx = 0;
		if (showDamage)
		{
			// Total is bullet value times bullet count: 25 per bullet with 4 bullets gives 100.
			// The spell must be SpellRangedData for these casts.
			int cur = (spell as SpellRangedData).bulletValue[this.level] * (spell as SpellRangedData).bulletCount[this.level];
			int next = (!this.maxedOut) ? ((spell as SpellRangedData).bulletValue[this.nextLevel] * (spell as SpellRangedData).bulletCount[this.nextLevel]) : cur;
			int last = (spell as SpellRangedData).bulletValue[this.lastLevel] * (spell as SpellRangedData).bulletCount[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[8], "gui_info_damage", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showHeal)
		{
			int cur = (spell as SpellRangedData).bulletValue[this.level] * (spell as SpellRangedData).bulletCount[this.level];
			int next = (!this.maxedOut) ? ((spell as SpellRangedData).bulletValue[this.nextLevel] * (spell as SpellRangedData).bulletCount[this.nextLevel]) : cur;
			int last = (spell as SpellRangedData).bulletValue[this.lastLevel] * (spell as SpellRangedData).bulletCount[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[5], "gui_info_heal", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		this.iconInfoLabel.Localize();
		this.iconInfoLabel.text = string.Format(this.iconInfoLabel.text, new object[]
		{
			"{m}",
			spell.manaReq,
			"{md}",
			spell.delta
		});
		this.descriptionList.RefreshList(2);
		(this.descriptionList.list[0] as StatAdvanced).Set("gui_unitinfo_manareq", spell.manaReq.ToString());
		(this.descriptionList.list[1] as StatAdvanced).Set("gui_unitinfo_manadelta", spell.delta.ToString());
	}

	/// <summary>
	/// Keeps the nameKey that RefreshLabels set from the ID.
	/// </summary>
	private void HeroInfo()
	{
		MeleeData meleeData = this.cityUnitData.data as MeleeData;
		this.description = this.nameKey + "Description";
		bool showHp = true;
		bool showDmg = true;
		int listSize = ((!showHp) ? 0 : 1) + ((!showDmg) ? 0 : 1);
		this.statsList.RefreshList(listSize);
		int idx = 0;
		if (showHp)
		{
			int cur = meleeData.maxHP[this.level];
			int next = (!this.maxedOut) ? meleeData.maxHP[this.nextLevel] : cur;
			int last = meleeData.maxHP[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[5], "gui_unitinfo_defense", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showDmg)
		{
			// Uses ceiling where UnitInfo rounds: 10 damage at attack speed 3 gives 4 here and 3
			// there.
			int cur = Mathf.CeilToInt((float)meleeData.damage[this.level] / meleeData.attackSpeed);
			int next = (!this.maxedOut) ? Mathf.CeilToInt((float)meleeData.damage[this.nextLevel] / meleeData.attackSpeed) : cur;
			int last = Mathf.CeilToInt((float)meleeData.damage[this.lastLevel] / meleeData.attackSpeed);
			int imageID = (!(meleeData as RangerData != null)) ? 4 : 7;
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[imageID], "gui_unitinfo_attack", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		this.descriptionList.RefreshList(4);
		(this.descriptionList.list[0] as StatAdvanced).Set("gui_unitinfo_movementspeed", meleeData.moveSpeed.ToString());
		(this.descriptionList.list[1] as StatAdvanced).Set("gui_unitinfo_attackspeed", meleeData.attackSpeed.ToString());
		(this.descriptionList.list[2] as StatAdvanced).Set("gui_unitinfo_attackpower", meleeData.damage[this.level].ToString());
		(this.descriptionList.list[3] as StatAdvanced).Set("gui_unitinfo_attackradius", meleeData.attackRange.ToString());
	}

	private void BuildingInfo()
	{
		CityBuildingData cityBuildingData = this.cityUnitData as CityBuildingData;
		BuildingData data = cityBuildingData.data;
		// Storage, mine and barrack types are tested on the city data itself, the tower type on
		// its inner data.
		StorageData storageData = cityBuildingData as StorageData;
		MineData mineData = cityBuildingData as MineData;
		BarrackData barrackData = cityBuildingData as BarrackData;
		TowerData towerData = cityBuildingData.data as TowerData;
		// Both keys are built from the plain enum name; RefreshLabels resets nameKey each time, so
		// the suffix is not added twice.
		this.description = this.nameKey + "_description";
		this.nameKey += "_name";
		bool showHp = data != null;
		bool showDmg = towerData != null;
		bool showStorage = storageData != null;
		bool showMineRate = mineData != null;
		bool showBarrackCapacity = barrackData != null;
		bool showLevel = this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle;
		// One row for each true flag; the order of the blocks below must match so idx walks the
		// list in step.
		int listSize = ((!showHp) ? 0 : 1) + ((!showDmg) ? 0 : 1) + ((!showStorage) ? 0 : 1) + ((!showMineRate) ? 0 : 1) + ((!showBarrackCapacity) ? 0 : 1) + ((!showLevel) ? 0 : 1);
		this.statsList.RefreshList(listSize);
		int idx = 0;
		if (showHp)
		{
			int cur = data.maxHP[this.level];
			int next = (!this.maxedOut) ? data.maxHP[this.nextLevel] : cur;
			int last = data.maxHP[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[5], "gui_unitinfo_defense", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showDmg)
		{
			int cur = Mathf.RoundToInt((float)towerData.damage[this.level] / towerData.attackSpeed);
			int next = (!this.maxedOut) ? Mathf.RoundToInt((float)towerData.damage[this.nextLevel] / towerData.attackSpeed) : cur;
			int last = Mathf.RoundToInt((float)towerData.damage[this.lastLevel] / towerData.attackSpeed);
			int imageID = 7;
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[imageID], "gui_unitinfo_attack", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showStorage)
		{
			int cur = storageData.capacity[this.level];
			int next = (!this.maxedOut) ? storageData.capacity[this.nextLevel] : cur;
			int last = storageData.capacity[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[(int)(storageData.resorceType - 1)], "gui_info_capacity", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showMineRate)
		{
			int cur = mineData.resourceRate[this.level];
			int next = (!this.maxedOut) ? mineData.resourceRate[this.nextLevel] : cur;
			int last = mineData.resourceRate[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[(int)(mineData.resorceType - 1)], "gui_info_productionrate", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (showBarrackCapacity)
		{
			int cur = barrackData.capacity[this.level];
			int next = (!this.maxedOut) ? barrackData.capacity[this.nextLevel] : cur;
			int last = barrackData.capacity[this.lastLevel];
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[9], "gui_info_capacity", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		// Current and next are equal, so the castle's level row shows no increase; both values are
		// one-based.
		if (showLevel)
		{
			int cur = this.level + 1;
			int next = cur;
			int last = this.lastLevel + 1;
			(this.statsList.list[idx] as StatProgress).Set(this.statsIcons[13], "gui_info_level", cur, next, last, "{0} [5EC5EA]+ {1}[-]", true);
			idx++;
		}
		if (this.mode == GUIInfoWindow.GUIInfoWindowMode.Castle)
		{
			this.descriptionList.RefreshList(0);
			return;
		}
		this.descriptionList.RefreshList(0);
	}

	public void ShowNextUnit()
	{
		List<CityMeleeData> all = Item.GetAll<CityMeleeData>();
		// If the current entry is not found FindIndex returns -1, so this shows the first entry;
		// past the end it wraps to 0.
		int idx = all.FindIndex((CityMeleeData u) => u == this.cityUnitData) + 1;
		this.Show(all[(idx >= all.Count) ? 0 : idx]);
	}

	public void ShowPrevUnit()
	{
		List<CityMeleeData> all = Item.GetAll<CityMeleeData>();
		// At index 0, or when not found (-2), this wraps to the last entry.
		int idx = all.FindIndex((CityMeleeData u) => u == this.cityUnitData) - 1;
		this.Show(all[(idx >= 0) ? idx : (all.Count - 1)]);
	}

	public void ShowNextHero()
	{
		List<PHeroCamp> all = PItem.GetAll<PHeroCamp>();
		// Heroes are matched by the camp's hero, not by data; forceMode false lets SetUnit pick
		// the mode again.
		int idx = all.FindIndex((PHeroCamp u) => u.hero == this.unit) + 1;
		this.Show(all[(idx >= all.Count) ? 0 : idx].hero, false, GUIInfoWindow.GUIInfoWindowMode.Unit);
	}

	public void ShowPrevHero()
	{
		List<PHeroCamp> all = PItem.GetAll<PHeroCamp>();
		int idx = all.FindIndex((PHeroCamp u) => u.hero == this.unit) - 1;
		this.Show(all[(idx >= 0) ? idx : (all.Count - 1)].hero, false, GUIInfoWindow.GUIInfoWindowMode.Unit);
	}

	public void ShowNextSpell()
	{
		List<CitySpellData> all = Item.GetAll<CitySpellData>();
		int idx = all.FindIndex((CitySpellData u) => u == this.cityUnitData) + 1;
		this.Show(all[(idx >= all.Count) ? 0 : idx]);
	}

	public void ShowPrevSpell()
	{
		List<CitySpellData> all = Item.GetAll<CitySpellData>();
		int idx = all.FindIndex((CitySpellData u) => u == this.cityUnitData) - 1;
		this.Show(all[(idx >= 0) ? idx : (all.Count - 1)]);
	}

	/// <summary>
	/// Lets a faded-out fold deactivate only once its alpha has reached zero.
	/// </summary>
	public void AlphaTweenerCallback(TweenAlpha tweener)
	{
		if (tweener.value <= 0f)
		{
			tweener.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs on each Production tick while subscribed; Hero and Artifact modes keep a time of zero.
	/// </summary>
	public void RefreshWaitingTimeLabel()
	{
		float time = 0f;
		switch (this.mode)
		{
		case GUIInfoWindow.GUIInfoWindowMode.Unit:
			time = Production.GetUnitUpgradeTime(Production.labs);
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Building:
		case GUIInfoWindow.GUIInfoWindowMode.Castle:
			time = Production.GetBuildingUpgradeTime(this.unit as PBuilding);
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Spell:
			time = Production.GetSpellUpgradeTime(Production.mageTower);
			break;
		}
		this.waitingTimeLabel.text = GUIManager.BuildTimeLeftLabel(0f, time);
		// The button template is reloaded and formatted with the gem price for the time left.
		this.completeUpgradeButtonLabel.Localize();
		this.completeUpgradeButtonLabel.text = string.Format(this.completeUpgradeButtonLabel.text, "{re}", Production.GetTimeGemPrice(time));
	}

	public void Upgrade()
	{
		// Ignores clicks until the bottom panel has fully faded in.
		if (this.bottomPanelAlphaTweener.value < 1f)
		{
			return;
		}
		this.UnsetBuildingUpgrade();
		// While the static flag is still set, this first call only unhooks and returns; once the
		// flag is cleared below, the following ticks run the Pay request.
		this.RefreshPayWindow();
		Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
		Production.onTick += new Production.EventHandler(this.RefreshPayWindow);
		GUIInfoWindow.refreshPayWindowDone = false;
	}

	/// <summary>
	/// Forces Building mode and runs the same tick-driven pay flow as Upgrade, but with the
	/// caller's unit, price and callbacks.
	/// </summary>
	public void SetToBuildingUpgrade(PUnit u, EnumDictionary price = null, Window.EventHandler confirmFunc = null, Window.EventHandler cancelFunc = null)
	{
		this.customUnit = u;
		this.customPrice = price;
		this.customConfirmFunc = confirmFunc;
		this.customCancelFunc = cancelFunc;
		this.mode = GUIInfoWindow.GUIInfoWindowMode.Building;
		this.Subscribe();
		this.RefreshPayWindow();
		Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
		Production.onTick += new Production.EventHandler(this.RefreshPayWindow);
		GUIInfoWindow.refreshPayWindowDone = false;
	}

	public void UnsetBuildingUpgrade()
	{
		// While the window is shown its production handlers are still needed, so they are removed
		// only when it is hidden.
		if (!GUIInfoWindow.instance.toggle.value)
		{
			this.Unsubscribe();
		}
		this.customUnit = null;
		this.customPrice = null;
		this.customConfirmFunc = (this.customCancelFunc = null);
	}

	/// <summary>
	/// Works out how long the work blocking this upgrade still needs and passes it to Pay along
	/// with the price and three callbacks: confirm, cancel and finish-previous. It runs again on
	/// each tick so the time stays current.
	/// </summary>
	private void RefreshPayWindow()
	{
		if (GUIInfoWindow.refreshPayWindowDone)
		{
			Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
			return;
		}
		float time = 0f;
		switch (this.mode)
		{
		case GUIInfoWindow.GUIInfoWindowMode.Unit:
			// A lab that is upgrading itself blocks with its own time; otherwise a queued unit
			// upgrade blocks only when it is for a different unit.
			if (Production.BuildingIsCurrentlyUpgrading(Production.labs))
			{
				time = Production.GetBuildingUpgradeTime(Production.labs);
			}
			else if ((int)Production.labs.queuedUpgrade.Key != this.cityUnitData.ID)
			{
				time = Production.GetUnitUpgradeTime(Production.labs);
			}
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Building:
		case GUIInfoWindow.GUIInfoWindowMode.Castle:
		{
			PBuilding currentBuilderTask = Production.GetCurrentBuilderTask();
			// The shown building's own running upgrade is not counted while the window is open,
			// and neither is the custom unit's.
			if (GUIInfoWindow.instance.toggle.value && this.unit as PBuilding == currentBuilderTask)
			{
				currentBuilderTask = null;
			}
			if (currentBuilderTask != this.customUnit && currentBuilderTask != null)
			{
				time = Production.GetBuildingUpgradeTime(currentBuilderTask);
			}
			if (this.unit != null)
			{
				// When the viewed building is the busy lab or the unit with ID 34 while the mage
				// tower is busy, their queue time is added.
				if (this.unit.id == (int)ID.BuildingLab && Production.labIsBusy)
				{
					time += Production.GetUnitUpgradeTime(Production.labs);
				}
				else if (this.unit.id == 34 && Production.mageTowerIsBusy)
				{
					time += Production.GetSpellUpgradeTime(Production.mageTower);
				}
			}
			break;
		}
		case GUIInfoWindow.GUIInfoWindowMode.Spell:
			if (Production.BuildingIsCurrentlyUpgrading(Production.mageTower))
			{
				time = Production.GetBuildingUpgradeTime(Production.mageTower);
			}
			else if ((int)Production.mageTower.queuedUpgrade.Key != this.cityUnitData.ID)
			{
				time = Production.GetSpellUpgradeTime(Production.mageTower);
			}
			break;
		}
		bool flag = false;
		// A custom price takes precedence; otherwise Pay runs only while the window is shown, and
		// with neither the flag stays false and the flow is torn down.
		if (this.customPrice != null)
		{
			flag = Production.instance.Pay(Production.ResourceDictionaryToArray(this.customPrice), time, new Production.EventHandler(this.ConfirmUpgrade), new Production.EventHandler(this.CancelUpgrade), new Production.EventHandler(this.CompletePrevious));
		}
		else if (GUIInfoWindow.instance.toggle.value)
		{
			flag = Production.instance.Pay(this.pendingPrice, time, new Production.EventHandler(this.ConfirmUpgrade), new Production.EventHandler(this.CancelUpgrade), new Production.EventHandler(this.CompletePrevious));
		}
		if (!flag)
		{
			PopupGUI.instance.HidePopup();
			Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
			GUIInfoWindow.refreshPayWindowDone = true;
			this.UnsetBuildingUpgrade();
		}
	}

	/// <summary>
	/// Finishes whatever RefreshPayWindow counted as blocking for the current mode, then ends the
	/// pay flow.
	/// </summary>
	private void CompletePrevious()
	{
		switch (this.mode)
		{
		case GUIInfoWindow.GUIInfoWindowMode.Unit:
			if (Production.labIsBusy)
			{
				Production.CompleteUnitUpgrade();
			}
			if (Production.BuildingIsCurrentlyUpgrading(Production.labs))
			{
				Production.CompleteBuildingUpgrade(Production.labs, false);
			}
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Building:
		case GUIInfoWindow.GUIInfoWindowMode.Castle:
		{
			PBuilding currentBuilderTask = Production.GetCurrentBuilderTask();
			if (currentBuilderTask != null)
			{
				Production.CompleteBuildingUpgrade(currentBuilderTask, false);
			}
			if (this.unit != null)
			{
				if (this.unit.id == (int)ID.BuildingLab && Production.labIsBusy)
				{
					Production.CompleteUnitUpgrade();
				}
				else if (this.unit.id == 34 && Production.mageTowerIsBusy)
				{
					Production.CompleteSpellUpgrade();
				}
			}
			break;
		}
		case GUIInfoWindow.GUIInfoWindowMode.Spell:
			if (Production.mageTowerIsBusy)
			{
				Production.CompleteSpellUpgrade();
			}
			if (Production.BuildingIsCurrentlyUpgrading(Production.mageTower))
			{
				Production.CompleteBuildingUpgrade(Production.mageTower, false);
			}
			break;
		}
		Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
		GUIInfoWindow.refreshPayWindowDone = true;
	}

	/// <summary>
	/// A custom confirm callback replaces the built-in upgrade and ends the flow at once.
	/// </summary>
	private void ConfirmUpgrade()
	{
		if (this.customConfirmFunc != null)
		{
			this.customConfirmFunc();
			this.customConfirmFunc = null;
			this.UnsetBuildingUpgrade();
			Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
			GUIInfoWindow.refreshPayWindowDone = true;
			return;
		}
		switch (this.mode)
		{
		case GUIInfoWindow.GUIInfoWindowMode.Unit:
			Production.instance.UpgradeUnit(this.cityUnitData as CityMeleeData);
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Building:
		case GUIInfoWindow.GUIInfoWindowMode.Castle:
			// With several buildings selected, each one whose upgrade is available is upgraded,
			// matching the summed pendingPrice.
			if (GUIManager.instance.currentBuildings.Count > 1)
			{
				foreach (CityBuilding current in GUIManager.instance.currentBuildings)
				{
					if (Production.BuildingUpgradeIsAvailable(current.pData))
					{
						Production.UpgradeBuilding(current.pData);
					}
				}
			}
			else if (this.customUnit != null)
			{
				// The custom unit is used once and then cleared.
				Production.UpgradeBuilding(this.customUnit as PBuilding);
				this.customUnit = null;
			}
			else
			{
				Production.UpgradeBuilding(this.unit as PBuilding);
			}
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Spell:
			Production.instance.Upgrade(this.cityUnitData as CitySpellData);
			break;
		}
		this.RefreshLabels();
		this.UnsetBuildingUpgrade();
		Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
		GUIInfoWindow.refreshPayWindowDone = true;
	}

	/// <summary>
	/// Runs the custom cancel callback at most once, then ends the pay flow.
	/// </summary>
	private void CancelUpgrade()
	{
		if (this.customCancelFunc != null)
		{
			this.customCancelFunc();
			this.customCancelFunc = null;
		}
		this.UnsetBuildingUpgrade();
		Production.onTick -= new Production.EventHandler(this.RefreshPayWindow);
		GUIInfoWindow.refreshPayWindowDone = true;
	}

	/// <summary>
	/// Picks the mode from the unit: the castle is tested first, then any building being upgraded,
	/// so an upgrading lab or mage tower gets Building mode. Barracks hand over to the barrack
	/// window and return without storing the unit.
	/// </summary>
	public void SetToCompleteBuildingUpgrade(PUnit u)
	{
		if (u.id == (int)ID.Building_T1_Castle)
		{
			this.cityUnitData = (u.data as CityUnitData);
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Castle;
		}
		else if (Production.BuildingIsCurrentlyUpgrading(u as PBuilding))
		{
			this.cityUnitData = (u.data as CityUnitData);
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Building;
		}
		else if (u is PHeroCamp)
		{
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Hero;
		}
		else if (u is PLab)
		{
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Unit;
		}
		else if (u is PMageTower)
		{
			this.mode = GUIInfoWindow.GUIInfoWindowMode.Spell;
		}
		else if (u is PBarrack)
		{
			GUIBarrackWindow.instance.CompleteQueue();
			return;
		}
		this.unit = u;
		this.Subscribe();
		// The first call asks Pay right away; removing before adding keeps one tick handler.
		this.RefreshPayTimeWindow();
		Production.onTick -= new Production.EventHandler(this.RefreshPayTimeWindow);
		Production.onTick += new Production.EventHandler(this.RefreshPayTimeWindow);
	}

	public void UnsetCompleteBuildingUpgrade()
	{
		// Like UnsetBuildingUpgrade, keeps the handlers while the window is shown.
		if (!GUIInfoWindow.instance.toggle.value)
		{
			this.Unsubscribe();
		}
	}

	public void CompleteUpgrade()
	{
		// Same fade-in guard as Upgrade.
		if (this.bottomPanelAlphaTweener.value < 1f)
		{
			return;
		}
		this.RefreshPayTimeWindow();
		Production.onTick -= new Production.EventHandler(this.RefreshPayTimeWindow);
		Production.onTick += new Production.EventHandler(this.RefreshPayTimeWindow);
	}

	public void CompleteRefresh(int id)
	{
		// Ignores upgrade-done events for other IDs; if a finish-now popup is pending it is closed
		// and the pay-time flow stops.
		if (id != this.cityUnitData.ID)
		{
			return;
		}
		this.RefreshLabels();
		if (PopupGUI.instance.finishNowIsPending)
		{
			PopupGUI.instance.HidePopup();
			Production.onTick -= new Production.EventHandler(this.RefreshPayTimeWindow);
		}
	}

	public void CompleteRefresh(PBuilding building)
	{
		// Refreshes for any finished building before checking whether it is the shown one; only
		// the shown building closes the popup and ends the flow.
		this.RefreshLabels();
		if (building != this.unit as PBuilding)
		{
			return;
		}
		if (PopupGUI.instance.finishNowIsPending)
		{
			PopupGUI.instance.HidePopup();
			Production.onTick -= new Production.EventHandler(this.RefreshPayTimeWindow);
		}
		this.UnsetCompleteBuildingUpgrade();
	}

	private void RefreshPayTimeWindow()
	{
		// Artifact mode leaves the time at zero.
		float time = 0f;
		switch (this.mode)
		{
		case GUIInfoWindow.GUIInfoWindowMode.Unit:
			time = Production.GetUnitUpgradeTime(Production.labs);
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Building:
		case GUIInfoWindow.GUIInfoWindowMode.Castle:
			time = Production.GetBuildingUpgradeTime(this.unit as PBuilding);
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Spell:
			time = Production.GetSpellUpgradeTime(Production.mageTower);
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Hero:
			time = Production.GetHeroRespawnTime(this.unit as PHeroCamp);
			break;
		}
		// Called again on each tick while hooked, so the time passed to Pay stays current.
		Production.instance.Pay(time, new Production.EventHandler(this.ConfirmCompleteUpgrade), new Production.EventHandler(this.CancelCompleteUpgrade), false);
	}

	/// <summary>
	/// Finishes the timer for the current mode, refreshes the panel and ends the pay-time flow.
	/// </summary>
	private void ConfirmCompleteUpgrade()
	{
		switch (this.mode)
		{
		case GUIInfoWindow.GUIInfoWindowMode.Unit:
			Production.CompleteUnitUpgrade();
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Building:
		case GUIInfoWindow.GUIInfoWindowMode.Castle:
			Production.CompleteBuildingUpgrade(this.unit as PBuilding, false);
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Spell:
			Production.CompleteSpellUpgrade();
			break;
		case GUIInfoWindow.GUIInfoWindowMode.Hero:
			Production.CompleteHeroRespawn(this.unit as PHeroCamp);
			break;
		}
		this.RefreshLabels();
		Production.onTick -= new Production.EventHandler(this.RefreshPayTimeWindow);
		this.UnsetCompleteBuildingUpgrade();
	}

	private void CancelCompleteUpgrade()
	{
		Production.onTick -= new Production.EventHandler(this.RefreshPayTimeWindow);
		this.UnsetCompleteBuildingUpgrade();
	}
}
