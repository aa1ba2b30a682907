// The start's GUI prefab: the GUI singletons under one root, their widgets wired as the inspector
// would, with the item that each list and floating group makes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Host
{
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
			{ "resourceParticlesPrefabs", typeof(ParticleSystem) },
		};
// A battle's loot bars, and the targets of their particles: Wood, Stone, Iron and Gold.
		counts["GUIManager.combatResourceBars"] = counts["GUIManager.combatResourceParticleAttractors"] = 4;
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
			// The battle's final screen: the victory and defeat folds in one panel that plays its
			// opening clip.
			GameObject final = Child(made[0].transform, "Combat Final");
			Clips(final, "GUIManager.combatFinal");
			foreach(string fold in new[] { "combatFinalVictoryFold", "combatFinalDefeatedFold" })
				((GameObject)typeof(GUIManager).GetField(fold, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(made[0])).transform.parent = final.transform;
			// The shop's category tabs.
			Transform shop = Child(root.transform, "Shop").transform;
			foreach(Category category in Enum.GetValues(typeof(Category)))
			{
				GameObject tab = Child(shop, "Category " + category);
				Clips(tab, "BuildingCategory");
				var c = tab.AddComponent<BuildingCategory>();
				c.category = category;
				Wire(c);
				tab.AddComponent<UIButton>().onClick.Add(new EventDelegate(c, "Press"));
			}
			foreach(AnimationTweener t in root.GetComponentsInChildren<AnimationTweener>(true))
				Set(t, "clipName", "Tween");
			// A button for each handler that the GUI's buttons call, named <Class>.<Method>.
			Transform buttons = Child(root.transform, "Buttons").transform;
			foreach(Component c in made)
			{
				foreach(MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if(m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && !m.IsSpecialName)
						Child(buttons, c.GetType().Name + "." + m.Name).AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)c, m.Name));
				}
			}
		});
	}
}
