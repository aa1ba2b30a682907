// The start's GUI prefab: the GUI singletons under one root, their widgets wired as the inspector
// would, with the item that each list and floating group makes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Host
{
	// The pages that a toggle of the GUI manager shows: the page, the toggle, and the manager's
	// widgets on it. The HUD's modes (the town, an island, a battle and its end) are on the HUD,
	// the others in the scroll menu.
	static readonly string[] Modes = { "cityMenuToggle", "exploreMenuToggle", "combatMenuToggle", "combatFinalToggle" };
	static readonly string[][] Pages =
	{
		new[] { "Town", "cityMenuToggle", "buildingSelectionPanel" },
		new[] { "Island", "exploreMenuToggle" },
		new[] { "Shop", "shopToggle", "buildingCards" },
		new[] { "Mage Tower", "mageTowerToggle", "kSpellIcons", "aSpellIcons", "availableSpellsLabel" },
		new[] { "Bank", "bankToggle", "gemCards" },
		new[] { "PvP", "pvpToggle", "pvpList", "pvpMapNode", "pvpRewardOn", "pvpRewardOff" },
		new[] { "Rating", "ratingToggle", "ratingList", "ratingPanel", "ratingScroll", "pvpFoldHighlight", "defenseFoldHighlight", "pvpFoldButton", "defenseFoldButton" },
		new[] { "Map", "mapMenuToggle", "mapNode", "navcoinLabel" },
		new[] { "Combat Menu", "combatMenuToggle", "combatButtonPanelTweener", "combatEndButtonTweener", "combatBottomPanelTweener", "combatTasks", "resourceToggleSprite",
			"timerLabel", "tDefRateGO" },
		new[] { "Combat Final", "combatFinalToggle", "combatFinalVictoryFold", "combatFinalDefeatedFold", "cUnitIcons" },
	};

	// The buttons of the handlers that no field of the GUI stands for: where each sits (a page,
	// the HUD, or a field of the handler's class), and the handlers, named <Class>.<Method>.
	static readonly string[][] Places =
	{
		new[] { "HUD", "PopupGUI.ShowSettings" },
		new[] { "Town", "GUIManager.ShowShopMenu", "GUIManager.ShowBankMenu", "GUIManager.ShowMapMenu", "GUIManager.PortalButton" },
		new[] { "Island", "GUIManager.OnGoHomeButton" },
		new[] { "resourceBarsRoot", "PopupGUI.ShowShopTransition" },
		new[] { "Rating", "GUIManager.RatingTop", "GUIManager.RatingShowMe" },
		new[] { "Combat Final", "GUIManager.CombatFinalContinue" },
		new[] { "heroPickMenu", "GUIManager.PickLeftHero", "GUIManager.PickRightHero", "GUIManager.Confirm" },
		new[] { "resourceShortageGameObject", "PopupGUI.Cancel" },
		new[] { "settingsGameObject", "PopupGUI.Cancel" },
		new[] { "unitRangeGameObject", "PopupGUI.UnitRangeMinus", "PopupGUI.UnitRangePlus", "PopupGUI.Cancel" },
		new[] { "upgradeFoldAlphaTweener", "GUIInfoWindow.Upgrade" },
		new[] { "currentUpgradeFoldAlphaTweener", "GUIInfoWindow.CompleteUpgrade" },
		new[] { "trainingUnitsPanel", "GUIBarrackWindow.CompleteQueue" },
		new[] { "fold", "GUIArtshopWindow.Craft", "GUIArtshopWindow.PremiumCraft" },
	};

	static void RegisterGui()
	{
		var lists = new Dictionary<string, Type>
		{
			{ "aUnitIcons", typeof(UnitIcon) }, { "tUnitIcons", typeof(TrainingUnitIcon) }, { "unitIcons", typeof(UnitIcon) },
			{ "cUnitIcons", typeof(UnitIcon) }, { "statsList", typeof(StatProgress) }, { "descriptionList", typeof(StatAdvanced) },
			{ "nextBuildingsIcons", typeof(BuildingIcon) }, { "kSpellIcons", typeof(KnownSpellIcon) }, { "aSpellIcons", typeof(AvailableSpellIcon) },
			{ "buildingCards", typeof(BuildingCard) }, { "gemCards", typeof(GemCard) }, { "ratingList", typeof(RatingGuiItem) },
			{ "pvpList", typeof(IslandIcon) }, { "combatIcons", typeof(CombatIconBarrack) }, { "heroIcons", typeof(CombatIconHero) },
			{ "spellIcons", typeof(CombatIcon) }, { "combatTasksItem", typeof(CombatTaskGUIItem) }, { "inventorySlotList", typeof(InventorySlot) },
		};
		var prefabs = new Dictionary<string, Type>
		{
			{ "buildingTitlePrefab", typeof(FloatingBuildingTitle) }, { "progressbarPrefab", typeof(FloatingProgress) },
			{ "productionPrefab", typeof(FloatingProgress) }, { "healthbarPrefab", typeof(Healthbar) },
			{ "notificationPrefab", typeof(FloatingNotification) }, { "warningPrefab", typeof(FloatingWarning) },
			{ "numberPrefab", typeof(FloatingNumber) }, { "constructionPrefab", typeof(FloatingConstructionMenu) },
			{ "FloatingGUI.pointer", typeof(FloatingPointer) }, { "manaParticlePrefab", typeof(ParticleSystem) },
			{ "resourceParticlesPrefabs", typeof(ParticleSystem) }, { "GUIManager.pvpMap", typeof(Transform) },
		};
		foreach(var pair in lists)
			listItems[pair.Key] = pair.Value;
		foreach(var pair in prefabs)
			prefabTypes[pair.Key] = pair.Value;

		Engine.RegisterPrefab("GUI", root =>
		{
			root.layer = LayerMask.NameToLayer("UI");
			Camera guiCamera = Child(root.transform, "GUI Camera").AddComponent<Camera>();
			guiCamera.cullingMask = 1 << root.layer;
			// The singletons come first, so that every reference to one of them is shared.
			Type[] parts = { typeof(GUIManager), typeof(PopupGUI), typeof(FloatingGUI), typeof(TextGUI), typeof(ScrollMenu),
				typeof(GUIInfoWindow), typeof(GUIBarrackWindow), typeof(GUIHeroWindow), typeof(GUIArtshopWindow),
				typeof(GUILabWindow), typeof(CloudsTransition), typeof(HighLighting) };
			var made = new List<Component>();
			foreach(Type part in parts)
				made.Add(Child(root.transform, part.Name).AddComponent(part));
			foreach(Component c in made)
				Wire(c);
			GUIManager gui = (GUIManager)made[0];
			// The PvP map, a template that the GUI copies: an island for each of the player's 22
			// opponent and territory slots.
			for(int i = 0; i < 22; i++)
				Child<IslandIcon>(Field<Transform>(gui, "pvpMap"), "PvP Island " + i);
			Field<Collider2D>(gui, "dialogCollider").name = "DialogBackground";
			// The popups' fade, a collider over the whole screen that takes the touches behind a popup.
			GameObject popupFade = Field<GameObject>(made[1], "fadeGameObject");
			popupFade.name = "Popup Fade";
			popupFade.AddComponent<BoxCollider2D>();
			// The pages, each shown while its toggle is on: the HUD's modes, whose toggles are one
			// group, and the scroll menu's pages another; turning one toggle of a group on turns the
			// others off.
			Transform scroll = Field<UIPanel>(made[4], "scrollPanel").transform;
			var pages = new Dictionary<string, Transform>();
			foreach(string[] page in Pages)
			{
				bool mode = Array.IndexOf(Modes, page[1]) >= 0;
				Transform p = pages[page[0]] = Child(mode ? gui.transform : scroll, page[0]).transform;
				UIToggle toggle = Field<UIToggle>(gui, page[1]);
				toggle.group = mode ? 1 : 2;
				toggle.gameObject.AddComponent<UIToggledObjects>().activate.Add(p.gameObject);
				for(int i = 2; i < page.Length; i++)
					Top(gui, page[i]).transform.parent = p;
				p.gameObject.SetActive(false);
			}
			// The slots of the labels that a page shows, in it (those that a field holds are in
			// `inside`): the battle's loot bars and their targets on its panel, the loot won on its
			// final screen, the missing resources in their grid.
			Action<Component, string, Transform> slots = (owner, name, place) => Array.ForEach(Field<Component[]>(owner, name), c => c.transform.parent.parent = place);
			foreach(string bars in new[] { "combatResourceBars", "combatResourceParticleAttractors" })
				slots(gui, bars, pages["Combat Menu"]);
			slots(gui, "trophiesLabels", pages["Combat Final"]);
			// The hall's reward: each count in its icon's slot.
			UI2DSprite[] rewardIcons = Field<UI2DSprite[]>(gui, "pvpRewardIcons");
			UILabel[] rewardCounts = Field<UILabel[]>(gui, "pvpRewardLabels");
			for(int i = 0; i < rewardIcons.Length; i++)
				rewardCounts[i].transform.parent.parent = rewardIcons[i].transform.parent;
			slots(made[1], "missingResourcesLabels", Field<UIGrid>(made[1], "missingResourcesGrid").transform);
			// The battle's final screen opens with a clip.
			Clips(pages["Combat Final"].gameObject, "GUIManager.combatFinal");
			// The shop's category tabs.
			foreach(Category category in Enum.GetValues(typeof(Category)))
			{
				GameObject tab = Child(pages["Shop"], "Category " + category);
				Clips(tab, "BuildingCategory");
				var c = tab.AddComponent<BuildingCategory>();
				c.category = category;
				Wire(c);
				Button(tab).onClick.Add(new EventDelegate(c, "Press"));
			}
			foreach(AnimationTweener t in root.GetComponentsInChildren<AnimationTweener>(true))
				Set(t, "clipName", "Tween");
			// The battle's end button shows a defeat until the goals are met.
			Top(gui, "interruptCombatButtonVictory").SetActive(false);
			// The name popup's field, whose label shows its text, which it sends to the popup's input check.
			UIInput field = Child(Top(made[1], "inputRequestGameObject").transform, "Name Field").AddComponent<UIInput>();
			field.label = Field<UILabel>(made[1], "inputRequestLabel");
			field.onSubmit.Add(new EventDelegate((MonoBehaviour)made[1], "ConfirmInput", field, "value"));
			Button(Top(made[1], "inputRequestConfirmLabel")).onClick.Add(new EventDelegate(field, "Submit"));
			// A window is a page of the scroll menu too: its widgets are in its panel, shown while its
			// toggle is on, and the panel starts hidden.
			foreach(Window w in root.GetComponentsInChildren<Window>(true))
			{
				GameObject fold = Field<GameObject>(w, "fold");
				w.toggle.group = 2;
				w.toggle.gameObject.AddComponent<UIToggledObjects>().activate.Add(fold);
				foreach(Transform child in new List<Transform>(w.transform.Cast<Transform>()))
				{
					if(child != fold.transform)
						child.parent = fold.transform;
				}
				fold.SetActive(false);
			}
			// The barrack's training panel, shown while its toggle is on.
			var barrack = (GUIBarrackWindow)made[6];
			barrack.trainingMenuToggle.gameObject.AddComponent<UIToggledObjects>().activate.Add(Field<UIPanel>(barrack, "trainingUnitsPanel").gameObject);
			// The buttons of the handlers that no field stands for, in the part that shows them.
			Transform hud = Child(gui.transform, "HUD").transform;
			pages["resourceBarsRoot"] = Top(gui, "resourceBarsRoot").transform;
			foreach(string[] place in Places)
			{
				Transform parent = place[0] == "HUD" ? hud : pages.ContainsKey(place[0]) ? pages[place[0]] : null;
				for(int i = 1; i < place.Length; i++)
				{
					string[] handler = place[i].Split('.');
					var owner = (MonoBehaviour)made.Find(m => m.GetType().Name == handler[0]);
					Button(Child(parent ?? Top(owner, place[0]).transform, place[i])).onClick.Add(new EventDelegate(owner, handler[1]));
				}
			}
			// The fades and scalings that show and hide a part: from nothing to whole, still until the
			// code plays them.
			foreach(string fade in new[] { "buildingSelectionPanel", "combatButtonPanelTweener", "dialogMainTweener", "heroPickMainTweener" })
			{
				TweenAlpha tween = Field<Component>(gui, fade).GetComponent<TweenAlpha>();
				tween.from = tween.value = 0f;
				tween.enabled = false;
			}
			foreach(string fade in new[] { "upgradeFoldAlphaTweener", "currentUpgradeFoldAlphaTweener", "hintAlphaTweener" })
				Field<TweenAlpha>(made[5], fade).from = 0f;
			TweenScale popup = Field<TweenScale>(made[1], "popupScaleTweener");
			foreach(TweenScale scale in new[] { Field<TweenScale>(gui, "combatEndButtonTweener"), popup })
			{
				scale.from = scale.value = Vector3.zero;
				scale.enabled = false;
			}
			// The selection menu goes once it has faded out; a popup once it has shrunk to nothing.
			Field<UIPanel>(gui, "buildingSelectionPanel").GetComponent<TweenAlpha>().onFinished.Add(new EventDelegate(gui, "SelectionTransitionComplete"));
			popup.onFinished.Add(new EventDelegate((MonoBehaviour)made[1], "PopupScaleTweenerCallback", popup, "tweenFactor"));
		});
	}
}
