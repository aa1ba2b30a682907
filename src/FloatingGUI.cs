/*
 * Pools floating UI elements and binds them to game objects: healthbars, building notifications,
 * warnings, upgrade and production bars, floating numbers and building titles, plus one
 * construction menu and one pointer. Each group keeps a prefab, every instance it has made, and a
 * map from owner object to the element that owner currently shows. GetElement(fg) reuses the first
 * inactive instance or instantiates a new one, and BindElement records the owner. The Show and
 * Refresh methods look up an existing bound element first and configure a new one only when none
 * is bound. Elements fade out and then call back here, for example through onDeactivate or
 * PoolWarning, so that PoolElement deactivates and unbinds them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloatingGUI : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; FloatingWarning and Healthbar reach the pools through
    /// it.
    /// </summary>
    public static FloatingGUI instance;

    [SerializeField]
    public Transform floatingElementsNode;
    [SerializeField]
    private Transform overlayFloatingElementsNode;
    [SerializeField]
    private Transform buildingTitlePrefab;
    [SerializeField]
    private Transform progressbarPrefab;
    [SerializeField]
    private Transform productionPrefab;
    [SerializeField]
    private Transform healthbarPrefab;
    [SerializeField]
    private Transform notificationPrefab;
    [SerializeField]
    private Transform warningPrefab;
    [SerializeField]
    private Transform numberPrefab;
    [SerializeField]
    private Transform constructionPrefab;
    [SerializeField]
    private Transform pointer;

    private FloatingGroup buildingTitleGroup;
    private FloatingGroup progressbarGroup;
    private FloatingGroup productionGroup;
    private FloatingGroup healthbarGroup;
    private FloatingGroup notificationGroup;
    private FloatingGroup warningGroup;
    private FloatingGroup numberGroup;
    public FloatingConstructionMenu constructionMenuInstance;
    public FloatingPointer pointerInstance;
    /// <summary>
    /// Lists every pooled group so ClearAllBinds can reach them all; the construction menu and
    /// pointer are single instances outside it.
    /// </summary>
    private readonly List<FloatingGroup> floatingGroups = new List<FloatingGroup>();
    /// <summary>
    /// Last overloaded state seen per resource, so SetMineWarnings recolours only on a change.
    /// </summary>
    private readonly Dictionary<ResourceType, bool> warningsMemory = new Dictionary<ResourceType, bool>();

    /// <summary>
    /// The groups must exist before any Show or Refresh call, and the two single instances are
    /// created hidden.
    /// </summary>
    private void Awake() {
        instance = this;

        progressbarGroup = new FloatingGroup(progressbarPrefab);
        productionGroup = new FloatingGroup(productionPrefab);
        healthbarGroup = new FloatingGroup(healthbarPrefab);
        notificationGroup = new FloatingGroup(notificationPrefab);
        warningGroup = new FloatingGroup(warningPrefab);
        numberGroup = new FloatingGroup(numberPrefab);
        buildingTitleGroup = new FloatingGroup(buildingTitlePrefab);

        floatingGroups.Add(progressbarGroup);
        floatingGroups.Add(productionGroup);
        floatingGroups.Add(healthbarGroup);
        floatingGroups.Add(notificationGroup);
        floatingGroups.Add(warningGroup);
        floatingGroups.Add(numberGroup);
        floatingGroups.Add(buildingTitleGroup);

        InitializeConstructionMenu();
        InitializePointer();
    }

    private void OnDestroy() {
        instance = null;
    }

    /// <summary>
    /// Binds are keyed by objects of the previous scene, so on each level load every element is
    /// released and the pointer hidden.
    /// </summary>
    private void OnLevelWasLoaded() {
        instance.HidePointer();
        ClearAllBinds();
    }

    private void ClearAllBinds() {
        foreach (FloatingGroup fg in floatingGroups) {
            ClearBinds(fg);
        }
        HideConstructionMenu();
    }

    /// <summary>
    /// The map is cleared, but the instances stay in the list, deactivated, for later reuse.
    /// </summary>
    private void ClearBinds(FloatingGroup fg) {
        fg.binds.Clear();
        foreach (FloatingElement fe in fg.list)
            NGUITools.SetActive(fe.gameObject, false);
    }

    private FloatingElement GetElement(FloatingGroup fg) {
        // activeSelf is tested rather than activeInHierarchy, so an element that is active itself
        // under an inactive parent still counts as in use.
        FloatingElement fe = fg.list.Find(fgx => !fgx.gameObject.activeSelf);
        if (fe == null) {
            // Assigning Transform.parent keeps world scale, so localScale is reset to one under
            // the new node.
            Transform tf = Instantiate(fg.prefab) as Transform;
            fe = tf.GetComponent<FloatingElement>();
            tf.parent = floatingElementsNode;
            tf.localScale = Vector3.one;
            fg.list.Add(fe);
        } else
            fe.gameObject.SetActive(true);
        return fe;
    }

    /// <summary>
    /// Returns null both for a null owner and for an unbound one; callers treat null as "create and
    /// bind a new element".
    /// </summary>
    private FloatingElement GetElement(FloatingGroup fg, MonoBehaviour mb) {
        if (mb == null)
            return null;

        FloatingElement fe;
        fg.binds.TryGetValue(mb, out fe);
        return fe;
    }

    /// <summary>
    /// With a null owner the element is handed out but never tracked, so only a direct
    /// PoolElement(fg, fe) call can return it.
    /// </summary>
    private void BindElement(FloatingGroup fg, FloatingElement fe, MonoBehaviour mb) {
        if (mb == null)
            return;

        if (fg.binds.ContainsKey(mb))
            fg.binds[mb] = fe;
        else
            fg.binds.Add(mb, fe);
    }

    /// <summary>
    /// Does nothing when the owner is not bound, so a second callback for the same owner changes
    /// nothing.
    /// </summary>
    private void PoolElement(FloatingGroup fg, MonoBehaviour mb) {
        if (fg.binds.ContainsKey(mb)) {
            fg.binds[mb].gameObject.SetActive(false);
            fg.binds.Remove(mb);
        }
    }

    /// <summary>
    /// For unbound elements such as floating numbers, deactivation alone returns them to the pool.
    /// </summary>
    private void PoolElement(FloatingGroup fg, FloatingElement fe) {
        fe.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each call adds another pair of subscriptions, so calling it twice for one DamageDealer
    /// refreshes its bar twice per change.
    /// </summary>
    public void DispatchHealtbar(DamageDealer dd) {
        dd.onHpChanged += new DamageDealer.DamageDealerEventHandler(RefreshHealthbar);
        dd.onHpRanOut += new DamageDealer.DamageDealerEventHandler(RetriveHealthbar);
    }

    public void RetriveHealthbar(DamageDealer dd) {
        PoolElement(healthbarGroup, dd);
    }

    /// <summary>
    /// No bar is shown at full or negative HP: with maxHP 100, HP 100 shows nothing and HP 60
    /// creates and binds a bar. Later hits reuse the bound bar and only refresh it.
    /// </summary>
    private void RefreshHealthbar(DamageDealer dd) {
        if (dd.data == null)
            return;
        if (dd.HP == dd.data.maxHP[dd.idx] || dd.HP < 0)
            return;

        Healthbar hRef = GetElement(healthbarGroup, dd) as Healthbar;
        if (!hRef) {
            hRef = GetElement(healthbarGroup) as Healthbar;
            BindElement(healthbarGroup, hRef, dd);
            hRef.SetDamageDealer(dd);
            hRef.SetTarget(dd.transform);
        }

        hRef.Refresh();
    }

    /// <summary>
    /// A negative iconNum shows the info notification. Any other value indexes the comma-separated
    /// interactIconTag, so "a,b" with iconNum 1 shows "b". iconNum must be below the number of
    /// tags.
    /// </summary>
    public void ShowBuildingNotification(PBuilding m, int iconNum = 0) {
        if (!GUIManager.inTown || m == null || Production.BuildingInConstruction(m))
            return;

        CityBuilding b = m.unit as CityBuilding;
        if (b == null)
            return;

        FloatingNotification ntfn = GetElement(notificationGroup, b) as FloatingNotification;
        if (!ntfn) {
            ntfn = GetElement(notificationGroup) as FloatingNotification;
            BindElement(notificationGroup, ntfn, b);
            ntfn.onDeactivate = new FloatingNotification.EventHandler(PoolNotification);
            // The vertical offset above the building centre depends on the building's type and
            // data ID. The target is set only when the notification is first bound, while later
            // calls change just the icon, colour and press handler.
            if (b is Barrack || b.data.ID == 114 || b.data.ID == 116 || b.data.ID == 120)
                ntfn.SetTarget(b.transform, b.offsetToCenter + Vector3.up * 1.5f);
            else if (b.data.ID == (int)ID.Building_T1_Castle)
                ntfn.SetTarget(b.transform, b.offsetToCenter + Vector3.up * 2f);
            else if (b is Lab)
                ntfn.SetTarget(b.transform, b.offsetToCenter + Vector3.up * 0.8f);
            else
                ntfn.SetTarget(b.transform, b.offsetToCenter);
        }

        // The info variant opens the building's info panel when pressed, not its interaction.
        if (iconNum < 0) {
            ntfn.SetNotification("{ub}", b);
            ntfn.ToggleColorInstant(false);
            ntfn.onPress = new FloatingNotification.EventHandler(InfoViaNotification);
            return;
        }
        // Mines show their resource icon, and the colour reflects whether that resource is
        // overloaded.
        if (b is Mine) {
            Mine mine = b as Mine;
            ntfn.SetNotification(GUIManager.resourcesIcons[mine.type], mine);
            ntfn.ToggleColorInstant(Production.ResourceIsOverloaded(mine.type));
            ntfn.onPress = new FloatingNotification.EventHandler(UseViaNotification);
        } else {
            string[] iconNames = b.data.interactIconTag.Split(',');
            ntfn.SetNotification(iconNames[iconNum], b);
            ntfn.ToggleColorInstant(false);
            ntfn.onPress = new FloatingNotification.EventHandler(UseViaNotification);
        }
    }

    /// <summary>
    /// m must not be null. Deactivate starts the notification's own hiding, and its onDeactivate,
    /// PoolNotification, later unbinds it.
    /// </summary>
    public void HideBuildingNotification(PBuilding m) {
        if (!GUIManager.inTown)
            return;
        CityBuilding b = m.unit as CityBuilding;
        if (b == null || !notificationGroup.binds.ContainsKey(b))
            return;
        (notificationGroup.binds[b] as FloatingNotification).Deactivate();
    }

    /// <summary>
    /// Outside the town nothing is pooled, so the notification stays bound.
    /// </summary>
    public void PoolNotification(MonoBehaviour mb) {
        if (!GUIManager.inTown)
            return;
        PoolElement(notificationGroup, mb);
    }

    /// <summary>
    /// The portal building starts the portal defense instead of selecting and interacting.
    /// </summary>
    public void UseViaNotification(MonoBehaviour mb) {
        if (mb is Mine) {
            GUIManager.instance.MineCollect(mb as Mine);
            return;
        }

        if (mb is CityBuilding) {
            CityBuilding cb = mb as CityBuilding;
            if (cb.data.getID() == (int)ID.BuildingPortal)
                GUIManager.instance.PortalDefense();
            else {
                GUIManager.instance.SelectBuilding(mb as CityBuilding, true);
                GUIManager.instance.BuildingInteract();
            }
        }
    }

    public void InfoViaNotification(MonoBehaviour mb) {
        if (mb is CityBuilding) {
            GUIManager.instance.SelectBuilding(mb as CityBuilding, true);
            GUIManager.instance.BuildingInfo();
        }
    }

    /// <summary>
    /// A recolour happens when a resource first seen is overloaded, or when a known resource
    /// changes state. For example, false then true recolours, while true then true does not. Only
    /// active notifications bound to mines of that resource are touched, and the new state is
    /// stored afterwards in every case.
    /// </summary>
    public void SetMineWarnings(ResourceType rt) {
        bool overloaded = Production.ResourceIsOverloaded(rt);

        if ((!warningsMemory.ContainsKey(rt) && overloaded) || (warningsMemory.ContainsKey(rt) && warningsMemory[rt] != overloaded)) {
            FloatingNotification fn;
            foreach (FloatingElement fe in notificationGroup.list) {
                if (fe.gameObject.activeInHierarchy) {
                    fn = fe as FloatingNotification;
                    if (fn.bindedObject is Mine && (fn.bindedObject as Mine).type == rt)
                        fn.ToggleColor(overloaded);
                }
            }
        }

        if (warningsMemory.ContainsKey(rt))
            warningsMemory[rt] = overloaded;
        else
            warningsMemory.Add(rt, overloaded);
    }

    /// <summary>
    /// Every store of the resource loses its notification. If the resource is overloaded, the store
    /// shows a "full" warning, or the "plus" key when the builder is idle and an upgrade is
    /// available. If it is not overloaded, active warnings whose bound store holds that resource
    /// are faded out.
    /// </summary>
    public void SetStoreWarnings(ResourceType rt) {
        bool overloaded = Production.ResourceIsOverloaded(rt);
        bool builderIsFree = Production.GetCurrentBuilderTask() == null;
        List<PStore> stores = PItem.GetAll<PStore>().FindAll(s => s.type == rt);

        foreach (PStore b in stores) {
            bool upgradable = Production.BuildingUpgradeIsAvailable(b);
            if (overloaded) {
                HideBuildingNotification(b);
                if (builderIsFree && upgradable)
                    ShowWarning(b, "gui_floatingwarning_full_plus");
                else
                    ShowWarning(b, "gui_floatingwarning_full");
            } else
                HideBuildingNotification(b);
        }
        if (!overloaded) {
            FloatingWarning fw;
            foreach (FloatingElement fe in warningGroup.list) {
                fw = fe as FloatingWarning;
                if (fe.gameObject.activeInHierarchy && (fw.bindedObject as Store).type == rt)
                    fw.Deactivate();
            }
        }
    }

    /// <summary>
    /// Buildings under construction or below level 1 get no warning. The key is set only when the
    /// warning is first bound, so an already shown warning keeps its earlier key.
    /// </summary>
    private void ShowWarning(PBuilding b, string key) {
        if (!GUIManager.inTown || Production.BuildingInConstruction(b))
            return;

        CityBuilding cb = b.unit as CityBuilding;
        if (cb == null || cb.level < 1)
            return;

        FloatingWarning fw = GetElement(warningGroup, cb) as FloatingWarning;
        if (!fw) {
            fw = GetElement(warningGroup) as FloatingWarning;
            BindElement(warningGroup, fw, cb);
            fw.SetTarget(cb.transform, cb.offsetToCenter);
            fw.Set(key, cb);
        }
    }

    public void HideWarning(PBuilding b) {
        if (!GUIManager.inTown)
            return;

        CityBuilding cb = b.unit as CityBuilding;
        if (!cb)
            return;

        if (warningGroup.binds.ContainsKey(cb))
            (warningGroup.binds[cb] as FloatingWarning).Deactivate();
    }

    /// <summary>
    /// Called by FloatingWarning once its fade-out has finished; fe is not needed because the owner
    /// identifies the bind.
    /// </summary>
    public void PoolWarning(FloatingElement fe, MonoBehaviour mb) {
        PoolElement(warningGroup, mb);
    }

    /// <summary>
    /// A unit that is not a CityBuilding gets its bar hidden instead. When a bar is first created
    /// for a building above level 0, that building's mine notification or production bar is hidden,
    /// and the upgrade bar takes its place.
    /// </summary>
    public void RefreshBuildingProgress(PBuilding b) {
        if (!GUIManager.inTown)
            return;

        CityBuilding cb = b.unit as CityBuilding;
        if (!cb) {
            HideBuildingProgress(b);
            return;
        }

        FloatingProgress fProgress = GetElement(progressbarGroup, cb) as FloatingProgress;
        if (!fProgress) {
            if (b.level != 0) {
                if (cb as Mine)
                    HideBuildingNotification((cb as Mine).mines);
                else if (cb as Barrack)
                    HideBuildingProductionProgress(cb.pData);
                else if (cb as MageTower)
                    HideBuildingProductionProgress(cb.pData);
                else if (cb as Lab)
                    HideBuildingProductionProgress(cb.pData);
                else if (cb as HeroCamp)
                    HideBuildingProductionProgress(cb.pData);
            }
            fProgress = GetElement(progressbarGroup) as FloatingProgress;
            BindElement(progressbarGroup, fProgress, cb);
            fProgress.SetBuilding(cb, Production.GetBuildingUpgradeProgress, Production.GetBuildingUpgradeDuration);
            fProgress.SetTarget(cb.transform, cb.offsetToCenter);
            fProgress.onDeactivate = new FloatingProgress.EventHandler(HideProgress);
        }
        fProgress.Refresh();
    }

    /// <summary>
    /// Hide only starts the fade; pooling happens when the bar's onDeactivate calls HideProgress.
    /// </summary>
    public void HideBuildingProgress(PBuilding b) {
        if (!GUIManager.inTown)
            return;

        CityBuilding cb = b.unit as CityBuilding;
        FloatingProgress fProgress = GetElement(progressbarGroup, cb) as FloatingProgress;
        if (fProgress)
            fProgress.Hide();

        //when building is built, we have to check notifications
        if (b.level == 0)
            return;

        if (b is PMine)
            Production.UpdateMineNotification(b as PMine);
        else if (b is PBarrack)
            Production.UpdateBarrackProgress(b as PBarrack);
        else if (b is PMageTower)
            Production.UpdateMageTowerProgress();
        else if (b is PLab)
            Production.UpdateLabProgress();
    }

    public void HideProgress(MonoBehaviour mb) {
        PoolElement(progressbarGroup, mb);
    }

    /// <summary>
    /// Unlike the other refresh methods, this one reconfigures the bar on every call: progress
    /// functions, icon, target and callback. A barrack's bar shows the unit at the front of its
    /// queue, so the queue must not be empty. Barracks use colour 0, and the other producers use
    /// colour 1. An unknown building type only logs a message, and the bar keeps its previous
    /// functions.
    /// </summary>
    public void RefreshProductionProgress(PBuilding b) {
        if (!GUIManager.inTown || Production.BuildingInConstruction(b))
            return;
        CityBuilding cb = b.unit as CityBuilding;
        FloatingProgress fProgress = GetElement(productionGroup, cb) as FloatingProgress;

        if (!fProgress) {
            fProgress = GetElement(productionGroup) as FloatingProgress;
            BindElement(productionGroup, fProgress, cb);
        }

        if (b is PBarrack) {
            fProgress.SetBuilding(cb, Production.GetCurrentUnitProgress, Production.GetCurrentUnitTrainingTime);
            fProgress.Set(Item.GetAll<CityMeleeData>().Find(u => u.ID == (b as PBarrack).queue[0].id).activIcon);
        } else if (b is PMageTower) {
            PMageTower t = b as PMageTower;
            fProgress.SetBuilding(cb, Production.GetSpellUpgradeProgress, Production.GetSpellUpgradeDuration);
            fProgress.Set(Item.GetAll<CitySpellData>().Find(u => u.ID == (int)t.queuedUpgrade.Key).activIcon, 1);
        } else if (b is PLab) {
            PLab l = b as PLab;
            fProgress.SetBuilding(cb, Production.GetUnitUpgradeProgress, Production.GetUnitUpgradeDuration);
            fProgress.Set(Item.GetAll<CityMeleeData>().Find(u => u.ID == (int)l.queuedUpgrade.Key).activIcon, 1);
        } else if (b is PHeroCamp) {
            PHeroCamp h = b as PHeroCamp;
            fProgress.SetBuilding(cb, Production.GetHeroRespawnProgress, Production.GetHeroRespawnDuration);
            fProgress.Set((h.hero.data as CityUnitData).activIcon, 1);
        } else
            Debug.Log("тип производства не определился");

        fProgress.SetTarget(cb.transform, cb.offsetToCenter);
        fProgress.onDeactivate = new FloatingProgress.EventHandler(HideProductionProgress);
        fProgress.Refresh();
    }

    public void HideBuildingProductionProgress(PBuilding b) {
        if (!GUIManager.inTown)
            return;

        CityBuilding cb = b.unit as CityBuilding;
        FloatingProgress fProgress = GetElement(productionGroup, cb) as FloatingProgress;
        if (fProgress)
            fProgress.Hide();
    }

    public void HideProductionProgress(MonoBehaviour mb) {
        PoolElement(productionGroup, mb);
    }

    /// <summary>
    /// Numbers are never bound; each one hands itself back through PoolNumber when it finishes.
    /// </summary>
    public void ShowNumber(int num, Color color, Vector3 position) {
        FloatingNumber fn = GetElement(numberGroup) as FloatingNumber;
        fn.SetNumber(num, color, position, new FloatingNumber.EventHandler(PoolNumber));
    }

    public void PoolNumber(FloatingElement fe) {
        PoolElement(numberGroup, fe);
    }

    /// <summary>
    /// A building that already has a title keeps it unchanged.
    /// </summary>
    public void ShowBuildingTitle(CityBuilding b) {
        if (buildingTitleGroup.binds.ContainsKey(b))
            return;

        FloatingBuildingTitle fbt = GetElement(buildingTitleGroup, b) as FloatingBuildingTitle;
        if (!fbt) {
            fbt = GetElement(buildingTitleGroup) as FloatingBuildingTitle;
            BindElement(buildingTitleGroup, fbt, b);
            fbt.SetTarget(b.transform, b.offsetToCenter);
            fbt.SetBuilding(b);
            fbt.onDeactivate = new FloatingBuildingTitle.EventHandler(HideBuildingTitle);
        }
    }

    public void RefreshBuildingTitle(CityBuilding b) {
        if (!GUIManager.inTown)
            return;

        if (buildingTitleGroup.binds.ContainsKey(b))
            (buildingTitleGroup.binds[b] as FloatingBuildingTitle).Refresh();
    }

    /// <summary>
    /// Hides every title in the pool, bound or not; each one's onDeactivate then pools it through
    /// the owner overload.
    /// </summary>
    public void HideBuildingTitle() {
        foreach (FloatingBuildingTitle b in buildingTitleGroup.list)
            b.Hide();
    }

    public void HideBuildingTitle(MonoBehaviour mb) {
        PoolElement(buildingTitleGroup, mb);
    }

    /// <summary>
    /// The construction menu is created once, parented like pooled elements, and starts hidden.
    /// </summary>
    private void InitializeConstructionMenu() {
        Transform tf = Instantiate(constructionPrefab) as Transform;
        tf.parent = floatingElementsNode;
        tf.localScale = Vector3.one;
        constructionMenuInstance = tf.GetComponent<FloatingConstructionMenu>();
        HideConstructionMenu();
    }

    public void ShowConstructionMenu(CityBuilding cb) {
        NGUITools.SetActive(constructionMenuInstance.gameObject, true);
        constructionMenuInstance.SetTarget(cb.transform, cb.offsetToCenter);
    }

    public void HideConstructionMenu() {
        NGUITools.SetActive(constructionMenuInstance.gameObject, false);
    }

    private void InitializePointer() {
        Transform t = Instantiate(pointer) as Transform;
        t.parent = overlayFloatingElementsNode;
        t.localScale = Vector3.one;
        pointerInstance = t.GetComponent<FloatingPointer>();
        HidePointer();
    }

    /// <summary>
    /// The element is deactivated before reparenting and reactivated after, so it is enabled again
    /// under its new parent. In world space the 3 units here add to the 2-unit lift in
    /// WorldSpaceUpdate, which puts the pointer 5 units above the building centre.
    /// </summary>
    public void ShowPointer(CityBuilding cb) {
        NGUITools.SetActive(pointerInstance.gameObject, false);
        pointerInstance.transform.parent = floatingElementsNode;
        NGUITools.SetActive(pointerInstance.gameObject, true);
        pointerInstance.SetMode(FloatingElementMode.WorldSpace);
        pointerInstance.TurnDown();
        pointerInstance.SetTarget(cb.transform, cb.offsetToCenter + Vector3.up * 3);
    }

    public void ShowPointerToTransform(Transform transform, Vector3 offset) {
        NGUITools.SetActive(pointerInstance.gameObject, false);
        pointerInstance.transform.parent = floatingElementsNode;
        NGUITools.SetActive(pointerInstance.gameObject, true);
        pointerInstance.SetMode(FloatingElementMode.WorldSpace);
        pointerInstance.TurnDown();
        pointerInstance.SetTarget(transform, offset);
    }

    /// <summary>
    /// Points at a GUI element in screen space on the overlay node; the offsets are in GUI units,
    /// 0.35 above the button by default.
    /// </summary>
    public void ShowPointer(Transform buttonTransform, float offsetY = 0.35f, float offsetX = 0) {
        NGUITools.SetActive(pointerInstance.gameObject, false);
        pointerInstance.transform.parent = overlayFloatingElementsNode;
        NGUITools.SetActive(pointerInstance.gameObject, true);
        pointerInstance.SetMode(FloatingElementMode.ScreenSpace);
        pointerInstance.SetTarget(buttonTransform, new Vector3(offsetX, offsetY, 0));
    }

    public void HidePointer() {
        NGUITools.SetActive(pointerInstance.gameObject, false);
    }
}
