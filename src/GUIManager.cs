/*
 * Drives the game's NGUI front end from one scene-wide object; Awake stores it in instance, and
 * the static helpers reach their widgets through that field. The city flow starts at building
 * selection (camera drag and click hooks, the left selection menu, row selection and rotation for
 * walls) and continues into construction placement, which searches outward for a spot that
 * TownIntegrityCheck accepts on the A* grid graph. Window flows (episode map, mage tower, shop,
 * bank, PvP, rating) open through scrollMenu and set a UIToggle that the in* properties read back,
 * and several of them poll Production.onTick until they are hidden. Combat, dialog, hero pick and
 * tutorial-highlight code share this object's tweeners and static fields, so a highlight, GUI lock
 * or dialog started by one flow stays in place until another call clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Prime31;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Page size of the rating table; RatingTop, the page buttons and RatingShowMeReceived all step
	/// their place ranges by it. The two particle spawners also reuse it as the upper bound of the
	/// Few emission tier.
	/// </summary>
	const int ratingRange = 50;
	
	/// <summary>
	/// Seconds for a dialog portrait's color tween. The fade-out before a portrait swap runs at
	/// half of this value.
	/// </summary>
	const float charactersTweenDuration = 0.33f;
	
    public delegate void EventHandler();
    public delegate void DialogEventHandler();
    /// <summary>
    /// Cast forwards each combat icon press through this delegate as a spawn type and an id.
    /// </summary>
    public delegate void CombatCastEventHandler(SpawnType type, int id);

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Every static member that touches widgets dereferences
    /// it, so those members work only while a GUIManager exists.
    /// </summary>
    public static GUIManager instance;
    private static GUIInfoWindow infoWindow;

    public static ScrollMenu scrollMenu
    {
        get
        {
            return instance._scrollMenu;
        }
    }
    private static Window[] windows;

    /// <summary>
    /// Each in* property reports whether one menu is open. Most read a UIToggle's value, the window
    /// ones also require that window's instance to exist, and inDialog and inSelectionMenu instead
    /// test whether a GameObject is active in the hierarchy.
    /// </summary>
    public static bool inInfo
    {
        get { return GUIInfoWindow.instance && GUIInfoWindow.instance.toggle.value; }
    }

    public static bool inBarrack
    {
        get { return GUIBarrackWindow.instance && GUIBarrackWindow.instance.toggle.value; }
    }

    public static bool inTown
    {
        get { return instance.cityMenuToggle.value; }
    }

    public static bool inExplore
    {
        get { return instance.exploreMenuToggle.value; }
    }

    public static bool inLab
    {
        get { return GUILabWindow.instance && GUILabWindow.instance.toggle.value; }
    }

    public static bool inMap
    {
        get { return instance.mapMenuToggle.value; }
    }

    public static bool inCombatFinal
    {
        get { return instance.combatFinalToggle.value; }
    }

    public static bool inMageTower
    {
        get { return instance.mageTowerToggle.value; }
    }

    public static bool inShop
    {
        get { return instance.shopToggle.value; }
    }

    public static bool inDialog
    {
        get { return instance.dialogMenu.activeInHierarchy; }
    }

    public static bool inSelectionMenu
    {
        get { return instance.buildingSelectionPanel.gameObject.activeInHierarchy; }
    }

    public static bool inBankMenu
    {
        get { return instance.bankToggle.value; }
    }

    public static bool inPVPMenu
    {
        get { return instance.pvpToggle.value; }
    }

    public static bool inRatingMenu
    {
        get { return instance.ratingToggle.value; }
    }

    [SerializeField]
    //panel on left with buttons zoomIn, Build etc
    private ScrollMenu _scrollMenu;

    [SerializeField]
    // button collapsed combat
    private UIToggle combatMenuToggle;

    [SerializeField]
    //button collapsed explore
    private UIToggle exploreMenuToggle;

    [SerializeField]
    //button city 
    private UIToggle cityMenuToggle;

    [SerializeField]
    private UIToggle combatFinalToggle;

    [SerializeField]
    private UIToggle mageTowerToggle;

    [SerializeField]
    private UIToggle shopToggle;

    [SerializeField]
    private UIToggle bankToggle;

    [SerializeField]
    private UIToggle pvpToggle;

    [SerializeField]
    private UIToggle ratingToggle;

    // button collapsed episode map
    public UIToggle mapMenuToggle;

    /// <summary>
    /// Backing fields of overlayMaterial; both are created on first use.
    /// </summary>
    private Shader _overlayShader;

    private Material _overlayMaterial;

    /// <summary>
    /// Builds the overlay material once from the named shader and caches it. HideAndDontSave keeps
    /// it out of the hierarchy and out of saved scenes. ToggleSpriteState assigns this one shared
    /// instance to every sprite it disables.
    /// </summary>
    public Material overlayMaterial
    {
        get
        {
            if (_overlayMaterial != null)
            {
                return _overlayMaterial;
            }

            if (_overlayShader == null)
            {
                _overlayShader = Shader.Find("Custom/Transparent Overlay Color Blend");
            }

            _overlayMaterial = new Material(_overlayShader);
            _overlayMaterial.hideFlags = HideFlags.HideAndDontSave;

            return _overlayMaterial;
        }
    }

    private int cachedBarrackUnitsCount;

    // резурсы
    public Sprite[] barracksIcons;
    /// <summary>
    /// ShowAttackButtons indexes this by barrack position, up to Production.barracks.Count, so it
    /// needs at least that many entries.
    /// </summary>
    public Sprite[] barracksButtons;
    private CityMeleeData uiUnitType;

    // city legend
    [HideInInspector]
    public List<CityBuilding> currentBuildings = new List<CityBuilding>();

    private List<CityBuilding> walls = new List<CityBuilding>();

    //legend for combat
    [SerializeField]
    private GameObject combatFinalVictoryFold;

    [SerializeField]
    private GameObject combatFinalDefeatedFold;

    [SerializeField]
    private UILabel combatFinalNoCasualtiesLabel;

    /// <summary>
    /// Casualty icons on the combat result screen. PreloadElements creates four up front, and
    /// RefreshCombatFinalLabels resizes the list to the victim count.
    /// </summary>
    [SerializeField]
    private GUIItemList cUnitIcons;

    /// <summary>
    /// Nothing in this class assigns these two handlers; CombatFinalContinue and StartCombatConfirm
    /// only invoke them when they are non-null.
    /// </summary>
    public EventHandler onBattleFinalConfirm;
    public EventHandler onAttackConfirm;

    /// <summary>
    /// Parent of one instantiated episode map per shown episode. ShowEpisodeMap lays the maps out
    /// along x by the UIGrid cell width and reads child i as episode i.
    /// </summary>
    [SerializeField]
    private Transform mapNode;

    [SerializeField]
    private UILabel navcoinLabel;

    // каста спеллов в магтауре
    [SerializeField]
    private GUIItemList kSpellIcons;
    [SerializeField]
    private GUIItemList aSpellIcons;
    [SerializeField]
    //количество доступных спелов в магтауэре
    private UILabel availableSpellsLabel;

    // список building cards в меню постройки
    [SerializeField]
    private GUIItemList buildingCards;

    // список gemcards в банке
    [SerializeField]
    private GUIItemList gemCards;

    [SerializeField]
    private GUIItemList pvpList;

    /// <summary>
    /// Holds the PvP map prefab until RefreshPVPLabels instantiates it under pvpMapNode. The field
    /// is then set to null, so later refreshes skip that step.
    /// </summary>
    [SerializeField]
    private Transform pvpMap;

    [SerializeField]
    private Transform pvpMapNode;

    //награды за захват клубка в PvP
    [SerializeField]
    private UI2DSprite[] pvpRewardIcons;

    /// <summary>
    /// Parallel to pvpRewardIcons: RefreshPVPReward writes label i for icon i and switches the
    /// icon's parent on or off as a single slot.
    /// </summary>
    [SerializeField]
    //название ресурсов сбоку от пвп лавки
    private UILabel[] pvpRewardLabels;

    [SerializeField]
    private UIGrid pvpRewardGrid;

    [SerializeField]
    //название rewardLable в пвп лавке
    private UILabel pvpRewardCollectLabel;

    [SerializeField]
    //кнопка тапа по клубку
    private UI2DSprite pvpRewardCollectButton;

    [SerializeField]
    private GameObject pvpRewardOn;

    [SerializeField]
    //переключатель
    private GameObject pvpRewardOff;

    [SerializeField]
    // рейтинг лист на правой части в пвп
    private GUIItemList ratingList;

    [SerializeField]
    private BuildingSelectionMenu buildingSelectionMenu;

    /// <summary>
    /// The selection menu's interact action. SetBuildingSelectionMenu rebuilds it for each selected
    /// building, RefreshBuildingMenu replaces it with ShowPVP for ID 127, and BuildingInteract runs
    /// it when it is non-null.
    /// </summary>
    public EventHandler onBuildingInteract;

    /// <summary>
    /// Alpha tween of the selection panel, taken from the panel in Awake. A value of 1 means the
    /// menu is fully shown, which SelectBuilding uses to ignore a repeat tap. A value at or below
    /// 0.01 lets SelectionTransitionComplete deactivate the panel.
    /// </summary>
    private TweenAlpha buildingSelectionTweener;

    /// <summary>
    /// Grid found among the panel's children in Awake. It is repositioned after buttons are shown
    /// or hidden so that the visible buttons close ranks.
    /// </summary>
    private UIGrid buildingSelectionGrid;

    [SerializeField]
    // левая нижняя кнопка интерактивного здания, физически все менюшка на левой стороне
    private UIPanel buildingSelectionPanel;

    [SerializeField]
    private UIButton buildingInteractButton;

    [SerializeField]
    // кнопка которая комвертится в кнопу информации//
    private UIButton buildingInfoButton;

    [SerializeField]
    //левая кнопка улучшения, когда идет конструкция
    private UIButton buildingUpgradeButton;

    [SerializeField]
    private UIButton buildingUpgradeFinishButton;

    [SerializeField]
    //левая кнопка отмены, когда идет улучшение
    private UIButton buildingCancelButton;

    [SerializeField]
    //кнопка защита в здании портале
    private UIButton portalDefenseButton;

    [SerializeField]
    //кнопка пвп в здании портале
    private UIButton portalPVPButton;

    [SerializeField]
    //кнопка рейтинга в замке
    private UIButton ratingButton;

    [SerializeField]
    //сообщение о выбранном здании в левом меню, которое еще и anchor, 
    // при некоторых элементах карты им тоже управляет
    private UILabel buildingSelectionLabel;

    [SerializeField]
    private UILabel buildingBoostLabel;

    [SerializeField]
    //количество сбора с шахт
    private UILabel mineResourceCountLabel;

    /// <summary>
    /// infoSprite and upgradeSprite swap on infoButton depending on whether an upgrade is available
    /// for the selected building.
    /// </summary>
    [SerializeField]
    private Sprite infoSprite;

    [SerializeField]
    private Sprite upgradeSprite;

    [SerializeField]
    private UI2DSprite infoButton;

    // четырепугольники с цветными ресурсами
    public Sprite[] resourceSprite;

    /// <summary>
    /// Indexed by resource enum value minus one, the same layout as resourceSprite and the particle
    /// attractors. The refresh methods skip resources whose index lies past the end of this array.
    /// </summary>
    [SerializeField]
    //ресурсы в городе
    private ResourceBar[] cityResourceBars;

    [SerializeField]
    private ResourceBar[] combatResourceBars;

    /// <summary>
    /// SetResourceData pairs attractor i with resource bar i, so each attractor array must line up
    /// by index with its bar array.
    /// </summary>
    public ParticleAttractor2D[] cityResourceParticleAttractors;

    public ParticleAttractor2D[] combatResourceParticleAttractors;

    /// <summary>
    /// Indexed by resource enum value minus one in SpawnResourceParticles.
    /// </summary>
    public GameObject[] resourceParticlesPrefabs;

    [SerializeField]
    private GameObject resourceBarsRoot;

    /// <summary>
    /// Found in Awake as the camera that renders the GUI layer. The particle spawners convert
    /// viewport points through it to place particles over the world.
    /// </summary>
    public static Camera guiCamera;
    [HideInInspector]
    public CityBuilding currentBuilding;
    private Player player;
    /// <summary>
    /// Cached in Awake from Static.instance. SelectBuilding installs its drag and click hooks on
    /// gc, and HideSelectMenu clears them.
    /// </summary>
    private GameCamera gc;

    /// <summary>
    /// Shared across scenes. SetResourceData adds only missing keys, so rebuilding the GUI never
    /// throws on duplicate keys. The icon strings are inline tags that labels embed, as
    /// ShowCombatMenu does for the attack price.
    /// </summary>
    public static Dictionary<ResourceType, string> resourcesIcons = new Dictionary<ResourceType, string>();
    public static Dictionary<ResourceType, Color> resourceColors = new Dictionary<ResourceType, Color>();
    [SerializeField]
    private Transform manaParticlePrefab;

    [SerializeField]
    private ParticleAttractor2D manaParticleAttractor;

    /// <summary>
    /// Highlight under the selected island. It is spawned once per selection and is hidden and
    /// dropped on deselect, on cleanup or when a construction is cancelled.
    /// </summary>
    private IslandHighlight islandHighlight;

    /// <summary>
    /// Island positions captured at drag start, one per entry in currentBuildings;
    /// OnBuildingDragEnd restores them when a drop is refused. buildingOrigin holds the collider
    /// centers captured at the same moment.
    /// </summary>
    private Vector3[] buildingTransformOrigin;

    private Vector3[] buildingOrigin;

    /// <summary>
    /// Result of the last integrity check during a drag. OnBuildingDragEnd accepts the move only
    /// when it is true.
    /// </summary>
    private bool allow;
    /// <summary>
    /// Building data of the active shop category, rebuilt by RefreshFilteredBuildingList.
    /// BuyBuilding(int) indexes into it with the card index.
    /// </summary>
    private List<CityBuildingData> filteredBuildingList;

    /// <summary>
    /// The construction being placed. Its unit, the unit's transform and the unit as a CityBuilding
    /// are kept together from BuyBuilding until confirm or cancel. While currentConstruction is
    /// non-null, selection, dragging and the integrity check all behave differently.
    /// </summary>
    private static Transform currentConstructionTransform;

    private static CityBuilding currentConstruction;

    private static Unit currentConstructionUnit;
    /// <summary>
    /// Island center of the last deselected building. PlaceNewConstruction starts its search from
    /// this point.
    /// </summary>
    private static Vector3 prevConstructionPosition;

    [SerializeField]
    private GameObject pvpFoldHighlight;

    [SerializeField]
    private GameObject defenseFoldHighlight;

    [SerializeField]
    private GameObject pvpFoldButton;

    [SerializeField]
    private GameObject defenseFoldButton;

    [SerializeField]
    //лоадер загрузки для интернета
    private GameObject loadingLabel;

    [SerializeField]
    private UILabel connectionLabel;

    /// <summary>
    /// Transparent tints used to fade a dialog portrait out before its sprite is swapped. The
    /// speaking side fades through white and the other side through grey.
    /// </summary>
    private readonly Color whiteClear = new Color(1, 1, 1, 0);
    private readonly Color greyClear = new Color(0.5f, 0.5f, 0.5f, 0);

    //панели рейтинга
    [SerializeField]
    private FloatLinearTweener ratingAlphaTweener;

    [SerializeField]
    private UIPanel ratingPanel;

    [SerializeField]
    private UIScrollView ratingScroll;

    /// <summary>
    /// Current rating page as a range of places starting at 1, with max equal to min + ratingRange.
    /// ratingCount is the total the server reports. Together these decide which page buttons
    /// ScrollMenu shows.
    /// </summary>
    private int ratingRangeMin;
    private int ratingRangeMax;
    private int ratingCount;
    /// <summary>
    /// Chooses which rating table is requested and which icon marks each row: true for the PvP
    /// fold, false for the defense fold.
    /// </summary>
    private bool ratingPvpMode = true;

    // Combat
    [Header("-------------COMBAT------------")]
    [SerializeField]
    private AnimationTweener combatBottomPanelTweener;

    [SerializeField]
    private TweenAlpha combatButtonPanelTweener;

    [SerializeField]
    //кнопка прерывания боя
    private TweenScale combatEndButtonTweener;

    [SerializeField]
    private GUIItemList combatIcons;

    [SerializeField]
    private GUIItemList heroIcons;

    [SerializeField]
    private GUIItemList spellIcons;

    [SerializeField]
    private UIPanel combatPanel;

    public CombatCastEventHandler onCombatCast;

    [SerializeField]
    // мана в бою
    private UILabel manaLabel;

    [SerializeField]
    // временная полоска в бою
    private UILabel timerLabel;

    [SerializeField]
    private UILabel attackLabel;

    [SerializeField]
    private UILabel cancelLabel;

    [SerializeField]
    private UILabel tDefWaveLabel;

    [SerializeField]
    private TweenColor manaColorTweener;

    [SerializeField]
    private TweenColor timerColorTweener;

    [SerializeField]
    private TweenScale manaScaleTweener;

    [SerializeField]
    private TweenScale timerScaleTweener;

    [SerializeField]
    private TweenScale manaIconScaleTweener;

    /// <summary>
    /// Shown on the result screen when the first loot slot is inactive after BuildResourceList has
    /// run.
    /// </summary>
    [SerializeField]
    private UILabel noTrophiesLabel;

    [SerializeField]
    private GameObject trophiesGameObject;

    [SerializeField]
    private GameObject combatTopPannelGO;

    [SerializeField]
    private GameObject tDefRateGO;

    [SerializeField]
    private UI2DSprite[] trophiesIcons;

    [SerializeField]
    private UILabel[] trophiesLabels;

    [SerializeField]
    private UIGrid trophiesResourcesGrid;

    [SerializeField]
    private UI2DSprite tDefLootIcon;

    [SerializeField]
    private UILabel[] tDefLootLabels;

    [SerializeField]
    private UIGrid trophiesGrid;

    [SerializeField]
    private TweenAlpha trophiesAlphaTweener;

    [SerializeField]
    private UILabel barracksLabel;

    /// <summary>
    /// UpdateBarracks plays this forward once no barrack is left, and ShowAttackButtons plays it
    /// back when it rebuilds the icons.
    /// </summary>
    [SerializeField]
    private TweenPosition barrackPositionTweener;

    [SerializeField]
    private AnimationTweener tasksAnimationTweener;

    [SerializeField]
    private UI2DSprite taskToggleSprite;

    [SerializeField]
    private UI2DSprite resourceToggleSprite;

    [SerializeField]
    private Sprite toggleButtonClose;

    [SerializeField]
    private Sprite toggleButtonOpen;

    /// <summary>
    /// ToggleResources moves this sibling to the end or the start of its parent, so the trophies
    /// grid places it after or before the bars.
    /// </summary>
    [SerializeField]
    private Transform combatResourcesBackgroundSnap;

    /// <summary>
    /// Open state of the combat task panel and the loot panel. Each Toggle method flips its flag
    /// and rebuilds the view from it.
    /// </summary>
    private bool taskToggle;
    private bool resourceToggle;

    /// <summary>
    /// Set by ShowCombatMenu. In defense mode no barrack or hero icons are built, and CancelCombat
    /// also requires the defense tutorial to be complete.
    /// </summary>
    private bool defense;

    /// <summary>
    /// Price passed to ShowCombatMenu. StartCombat charges it, and ShowCombatTasks skips PvP task
    /// lists when it is zero.
    /// </summary>
    private int pendingAttackPrice;

    [SerializeField]
    private GameObject interruptCombatButtonVictory;
    [SerializeField]
    private GameObject interruptCombatButtonDefeat;

    [SerializeField]
    private GameObject combatTasks;

    [SerializeField]
    //указатель позиции блока задач
    private GameObject combatTasksBackgroundSnap;

    [SerializeField]
    private GUIItemList combatTasksItem;

    [SerializeField]
    // Dialogs
    [Header("-------------DIALOGS------------")]
    private TypewriterEffect dialogTypewriter;

    [SerializeField]
    private UILabel dialogNameLabel;

    [SerializeField]
    private UILabel dialogSpeechLabel;

    [SerializeField]
    private TweenAlpha dialogFadeTweener;

    [SerializeField]
    //левый персонаж появляется в диалоге - эффект
    private TweenAlpha dialogLeftTweener;

    [SerializeField]
    //правый твинер появления персонажа в диалоге - эффект
    private TweenAlpha dialogRightTweener;

    [SerializeField]
    //прозрачность диалоговой части
    private TweenAlpha dialogMainTweener;

    [SerializeField]
    //шаблон раскраски левого персонажа - эффект
    private TweenColor leftCharacterColorTween;

    [SerializeField]
    //раскраска правого персонажа - эффект
    private TweenColor rightCharacterColorTween;

    [SerializeField]
    private TweenScale leftCharacterScaleTween;

    [SerializeField]
    private TweenScale rightCharacterScaleTween;

    [SerializeField]
    private TweenPosition dialogBackgroundPositionTween;

    [SerializeField]
    private UI2DSprite leftCharacterSprite;

    [SerializeField]
    private UI2DSprite rightCharacterSprite;

    [SerializeField]
    private GameObject dialogMenu;

    [SerializeField]
    private GameObject dialogContinueLabel;

    [SerializeField]
    //отключатель/закрыватель диалога
    private Collider2D dialogCollider;

    /// <summary>
    /// Tap handler for the open dialog. Both SetDialogMenu and SetDialogTapListener enable the
    /// continue label and the dialog collider only while this handler is non-null.
    /// </summary>
    private DialogEventHandler onDialogProgress;
    /// <summary>
    /// Arguments for string.Format on the localized speech text. RefreshDialogLabels reapplies them
    /// after every relocalization.
    /// </summary>
    private object[] speechData;
    private string nameKey;
    private string speechKey;
    /// <summary>
    /// Target portraits and speaking side read by the two swap coroutines. SetCharacters restarts
    /// both coroutines each time it changes these.
    /// </summary>
    private Sprite leftCharacter;
    private Sprite rightCharacter;
    private DialogTail tail;

    [SerializeField]
    private TweenAlpha heroPickMainTweener;

    [SerializeField]                          //прозрачность фона
    private TweenAlpha heroPickFadeTweener;

    [SerializeField]
    //левый героя - эффект
    private TweenScale heroPickLeftCharacterScaleTween;

    [SerializeField]
    //правый герой - эффект
    private TweenScale heroPickRightCharacterScaleTween;

    [SerializeField]
    //меню всего для выбора героя корень
    private GameObject heroPickMenu;

    [SerializeField]
    //лейбл выбор - в выбор главного хэроя вопрос, выбрать героя или подтвердить его же
    private UILabel heroPickLabel;

    /// <summary>
    /// 0 before a choice, 1 for the left hero and 2 for the right. Confirm does nothing while it is
    /// 0.
    /// </summary>
    private int pick;

    [SerializeField]
    private Sprite interactionDefaultIcon;

    [SerializeField]
    private UI2DSprite interactionIcon;

    [SerializeField]
    private UI2DSprite resCollectIcon;

    /// <summary>
    /// Fixed tutorial targets indexed by ButtonToggleHighlight: 0 and 1 in the Shop case, 2 and 3
    /// in BuildingSelectInteract, 4 in BarrackFinish, 6 and 7 in BuildingSelectFinish, and 8 in
    /// GemButton.
    /// </summary>
    [SerializeField]
    private UI2DSprite[] spriteRefs;

    /// <summary>
    /// Pulse colors: ColorApply lerps from highlightColorPulse at 0 to highlightColor at 1 as
    /// pulseTweener runs.
    /// </summary>
    [SerializeField]
    private Color highlightColor;

    [SerializeField]
    private Color highlightColorPulse;

    [SerializeField]
    private FloatLinearTweener pulseTweener;

    /// <summary>
    /// Sprites of the current tutorial highlight. ColorApply tints them on every pulse step, and
    /// TurnOffLastHighlight restores them and nulls the field.
    /// </summary>
    private static UI2DSprite[] sprites;

    /// <summary>
    /// True while ToggleGUIRoutine has moved the GUI colliders out of reach. It is set at the end
    /// of the frame in which the lock was requested.
    /// </summary>
    public static bool guiLocked;
    /// <summary>
    /// True between a ToggleGUI call and the end of that frame. Further calls in the same frame are
    /// dropped, so the first request wins.
    /// </summary>
    private bool toggleCharged;

    /// <summary>
    /// Tutorial callback shared by the highlight helpers; CallbackWrap runs it and then unlocks the
    /// GUI. callbackDelegate wraps CallbackWrap for NGUI onClick lists, and currentTargetButton
    /// remembers the button it was last added to, so it can be removed from there later.
    /// </summary>
    private static DialogEventHandler call;
    private static EventDelegate callbackDelegate;
    private static UIButton currentTargetButton;

    /// <summary>
    /// Parallel lists: when a portrait is found in dialogSprites, the offset at the same index in
    /// dialogSpritesOffset is added to dialogOffset.
    /// </summary>
    [SerializeField]
    private List<Sprite> dialogSprites = new List<Sprite>();

    [SerializeField]
    private List<Vector2> dialogSpritesOffset = new List<Vector2>();
    /// <summary>
    /// Every BoxCollider2D under this object, gathered once in Start. persistentColliders is the
    /// subset that stays clickable while the GUI is locked.
    /// </summary>
    private readonly List<BoxCollider2D> colliders = new List<BoxCollider2D>();
    private readonly List<BoxCollider2D> persistentColliders = new List<BoxCollider2D>();
    /// <summary>
    /// Base local position of the left portrait. The right portrait uses the same offset with x
    /// negated.
    /// </summary>
    [SerializeField]
    private Vector3 dialogOffset = new Vector3(-270f, -120f, 0f);

    private void Awake()
    {
        // Stored before anything else, so the static helpers can use it from this point on.
        instance = this;
		
        player = Static.instance.Player;
        gc = Static.instance.MainCamera;

        // Runs before the child loop below and depends on the serialized attractor and
        // resource-bar arrays lining up by index.
        SetResourceData();
        SelectionMenuResetButtonsPositions();

        // Every direct child is switched on at load, whatever active state it was saved in.
        for (int i = 0; i < transform.childCount; i++)
        {
            NGUITools.SetActive(transform.GetChild(i).gameObject, true);
        }

        guiCamera = NGUITools.FindCameraForLayer(LayersManager.guiLayer);
        buildingSelectionTweener = buildingSelectionPanel.GetComponent<TweenAlpha>();
        buildingSelectionGrid = buildingSelectionPanel.gameObject.GetComponentInChildren<UIGrid>();
    }

    /// <summary>
    /// Clears the building selection and closes the dialog and hero pick without animation whenever
    /// a level finishes loading.
    /// </summary>
    private void OnLevelWasLoaded()
    {
        currentBuilding = null;
        currentBuildings.Clear();

        HideDialogMenuInstant();
        HideHeroPickInstant();
    }

    /// <summary>
    /// The pulse and callback hooks are set up before ShowHeroPick may run, so later highlight
    /// calls find them. The GUI lock collider list is gathered last, so it includes whatever
    /// PreloadElements has added under this object.
    /// </summary>
    private void Start()
    {
        InitializePulseTweener();
        InitializeCallback();
        HideDialogMenuInstant();
        HideHeroPickInstant();

        // A new player's tutorial begins with the pick of a hero, then of a name.
        if (!PPlayer.tutorialComplete[TutorialLines.gender])
        {
            ShowHeroPick();
        }

        PreloadElements();

        InitializeGUILocks();
    }

    /// <summary>
    /// Fills the shared icon-tag and color tables once per process and wires each particle
    /// attractor to the matching resource bar's pump.
    /// </summary>
    private void SetResourceData()
    {
        if (!resourcesIcons.ContainsKey(ResourceType.None))
        {
            resourcesIcons.Add(ResourceType.None, string.Empty);
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Wood))
        {
            resourcesIcons.Add(ResourceType.Wood, "{rw}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Stone))
        {
            resourcesIcons.Add(ResourceType.Stone, "{rs}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Iron))
        {
            resourcesIcons.Add(ResourceType.Iron, "{ri}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Gold))
        {
            resourcesIcons.Add(ResourceType.Gold, "{rg}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Gem))
        {
            resourcesIcons.Add(ResourceType.Gem, "{re}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Token))
        {
            resourcesIcons.Add(ResourceType.Token, "{rt}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.RatingTD))
        {
            resourcesIcons.Add(ResourceType.RatingTD, "{et}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.RatingPvP))
        {
            resourcesIcons.Add(ResourceType.RatingPvP, "{ep}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Essence))
        {
            resourcesIcons.Add(ResourceType.Essence, "{rb}");
        }

        if (!resourcesIcons.ContainsKey(ResourceType.Shard))
        {
            resourcesIcons.Add(ResourceType.Shard, "{rd}");
        }

        if (!resourceColors.ContainsKey(ResourceType.Wood))
        {
            resourceColors.Add(ResourceType.Wood, new Color(236f / 255f, 146f / 255f, 0f / 255f));
        }

        if (!resourceColors.ContainsKey(ResourceType.Stone))
        {
            resourceColors.Add(ResourceType.Stone, new Color(241f / 255f, 242f / 255f, 249f / 255f));
        }

        if (!resourceColors.ContainsKey(ResourceType.Iron))
        {
            resourceColors.Add(ResourceType.Iron, new Color(164f / 255f, 1.4912281f, 248f / 255f));
        }

        if (!resourceColors.ContainsKey(ResourceType.Gold))
        {
            resourceColors.Add(ResourceType.Gold, Color.yellow);
        }

        if (!resourceColors.ContainsKey(ResourceType.Gem))
        {
            resourceColors.Add(ResourceType.Gem, Color.green);
        }

        if (!resourceColors.ContainsKey(ResourceType.Token))
        {
            resourceColors.Add(ResourceType.Token, Color.cyan);
        }

        if (!resourceColors.ContainsKey(ResourceType.RatingTD))
        {
            resourceColors.Add(ResourceType.RatingTD, Color.white);
        }

        if (!resourceColors.ContainsKey(ResourceType.RatingPvP))
        {
            resourceColors.Add(ResourceType.RatingPvP, Color.yellow);
        }

        if (!resourceColors.ContainsKey(ResourceType.Essence))
        {
            resourceColors.Add(ResourceType.Essence, Color.cyan);
        }

        if (!resourceColors.ContainsKey(ResourceType.Shard))
        {
            resourceColors.Add(ResourceType.Shard, Color.red);
        }

        // Attractor i pumps bar i. A bar array shorter than its attractor array would throw here.
        for(int i=0; i<cityResourceParticleAttractors.Length; i++)
        {
             cityResourceParticleAttractors[i].onParticleHit = cityResourceBars[i].IconPump;
        }

        for (int i = 0; i < combatResourceParticleAttractors.Length; i++)
        {
            combatResourceParticleAttractors[i].onParticleHit = combatResourceBars[i].IconPump;
        }

        // Mana particles that reach the mana attractor trigger the mana icon pump through
        // GainMana.
        manaParticleAttractor.onParticleHit = GainMana;
    }

    /// <summary>
    /// Sizes each item list ahead of its first use. The mage tower slot list uses the slot table of
    /// the first MageTowerData, so at least one MageTowerData must exist.
    /// </summary>
    private void PreloadElements()
    {
        cUnitIcons.RefreshList(4); // используется

        heroIcons.RefreshList(2); // используется

        combatIcons.RefreshList(4); // используется
		
        spellIcons.RefreshList(6); // используется

        buildingCards.RefreshList(10); // используется

        gemCards.RefreshList(5); // используется
		
		kSpellIcons.RefreshList(Item.GetAll<CitySpellData>().Count); // используется
		
		aSpellIcons.RefreshList(Item.GetAll<MageTowerData>()[0].numSlots.Count); // используется
    }

    /// <summary>
    /// Clears the singleton so that nothing keeps using a destroyed manager through it.
    /// </summary>
    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// NGUI sends this when the language changes. It redraws whichever windows are open with the
    /// new strings.
    /// </summary>
    private void OnLocalize()
    {
        RefreshCurrentWindow(currentBuilding ? currentBuilding.pData : null);
    }

    // refresh GUIInfoWindow if opened else GUIBarrackWindow if opened..
    public void RefreshCurrentWindow(PBuilding b)
    {
        // Window labels are refreshed only while the scroll menu is up, and several windows can
        // refresh in one call if their toggles are on. The selection menu and the shop are checked
        // regardless. The PBuilding parameter gives this method the signature that
        // Production.onBuildingUpgradeDone expects, which BuildingUpgrade relies on when it
        // subscribes it.
        if (scrollMenu.ScrollMenuIsEnabled())
        {
            if (inInfo)
            {
                GUIInfoWindow.instance.RefreshLabels();
            }

            if (inBarrack)
            {
                GUIBarrackWindow.instance.RefreshLabels();
            }

            if (inLab)
            {
                GUILabWindow.instance.RefreshLabels();
            }

            if (inMap)
            {
                RefreshMapLabels();
            }

            if (inCombatFinal)
            {
                RefreshCombatFinalLabels();
            }

            if (inMageTower)
            {
                RefreshMageTowerLabels();
            }

            if (inDialog)
            {
                RefreshDialogLabels();
            }

            if (inBankMenu)
            {
                RefreshBankLabels();
            }
        }

        if (inSelectionMenu)
        {
            RefreshSelectMenuLabels();
        }

        if (inShop)
        {
            RefreshShopLabels();
        }
    }

    // new building selection
    private void SelectCurrentBuilding()
    {
        if (!currentBuilding)
        {
            return;
        }

        // The main building is selected first. Then each row member is deselected and reselected,
        // so all of them show as selected together.
        currentBuilding.Select();
        for (int i = 0; i < currentBuildings.Count; i++)
        {
            currentBuildings[i].Deselect(true);
            currentBuildings[i].Select();
        }
		
        FloatingGUI.instance.ShowBuildingTitle(currentBuilding);

        // Only one island highlight exists at a time; an existing one is kept.
        if (!islandHighlight)
        {
            islandHighlight = IslandHighlight.Spawn(currentBuilding.transform.parent);
        }
    }

    // new building deselection
    public void DeselectCurrentBuilding()
    {
        if (!currentBuilding)
        {
            return;
        }

        for (int i = 0; i < currentBuildings.Count; i++)
        {
            currentBuildings[i].Deselect(false);
        }

        // Remembers where the selection was, so the next construction search starts near it.
        prevConstructionPosition = currentBuilding.transform.parent.collider.bounds.center;
        currentBuilding.Deselect(false);
        currentBuildings.Clear();
		
        FloatingGUI.instance.HideBuildingTitle();

        if (islandHighlight)
        {
            islandHighlight.Hide();
            islandHighlight = null;
        }
    }

    /// <summary>
    /// Picks the plural key for a gem count. For the language at knownLanguages[1], counts whose
    /// last two digits are 11 to 14 take the normal form; otherwise a last digit of 1 takes single
    /// and 2 to 4 take the odd form. For example, 21 gives single, 23 gives odd, 112 gives normal
    /// and 25 gives normal. Other languages use single only for exactly 1.
    /// </summary>
    public static string BuildGemLabel(int amount)
    {
        string key;

        if (Localization.language == Localization.knownLanguages[1]) // Russian
        {
            int lastDigit = amount % 10;
            int twoDigits = amount % 100;

            if (twoDigits == 11 || twoDigits == 12 || twoDigits == 13 || twoDigits == 14)
            {
                key = "gui_resourcegems_normal";
            }
            else if (lastDigit == 1)
            {
                key = "gui_resourcegems_single";
            }
            else if (lastDigit == 2 || lastDigit == 3 || lastDigit == 4)
            {
                key = "gui_resourcegems_odd_rus";
            }
            else
            {
                key = "gui_resourcegems_normal";
            }
        }
        else
        {
            key = amount == 1 ? "gui_resourcegems_single" : "gui_resourcegems_normal";
        }

        return Localization.Get(key);
    }

    /// <summary>
    /// Packs the nonzero entries of a resource array into the first slots of an icon and label
    /// strip, using resourceSprite[i] for resource i. Example: {0, 5, 0, 12} with four slots fills
    /// slot 0 with sprite 1 and "5", fills slot 1 with sprite 3 and "12", and hides slots 2 and 3.
    /// Nonzero entries past the last slot are dropped. The grid is repositioned, and true returned,
    /// only if something was shown; a null or empty array leaves the slots untouched.
    /// </summary>
    public static bool BuildResourceList(int[] resources, UI2DSprite[] resourcesIcons, UILabel[] resourcesLabels, UIGrid resourcesGrid)
    {
        var notEmpty = false;

        if (resources != null && resources.Length > 0)
        {
            var activeNum = 0;

            for (int i = 0; i < resources.Length; i++)
            {
                if (resources[i] != 0)
                {
                    notEmpty = true;

                    // A slot is the label's parent object, which holds both the icon and the
                    // label.
                    NGUITools.SetActive(resourcesLabels[activeNum].cachedTransform.parent.gameObject, true);
                    resourcesIcons[activeNum].sprite2D = instance.resourceSprite[i];
                    resourcesLabels[activeNum].text = resources[i].ToString();

                    activeNum++;
                }

                if (activeNum >= resourcesIcons.Length)
                {
                    break;
                }
            }

            for (int i = activeNum; i < resourcesIcons.Length; i++)
            {
                NGUITools.SetActive(resourcesLabels[i].cachedTransform.parent.gameObject, false);
            }
        }

        if (notEmpty)
        {
            resourcesGrid.Reposition();
        }

        return notEmpty;
    }

    /// <summary>
    /// Formats the remaining time rounded up to whole seconds, switching format at one minute and
    /// at one hour. Example: finish 4000 and progress 274.8 give 3726 s, shown as 1 hour and 2
    /// minutes with the seconds dropped.
    /// </summary>
    public static string BuildTimeLeftLabel(float progressTime, float finishTime)
    {
        int timeLeft = Mathf.CeilToInt(finishTime - progressTime);

        if (timeLeft < 60)
        {
            return string.Format(Localization.Get("timeformat_s"), timeLeft);
        }

        if (timeLeft < 3600)
        {
            var minutes = Mathf.FloorToInt(timeLeft / 60);
            var seconds = timeLeft - minutes * 60;
            return string.Format(Localization.Get("timeformat_ms"), minutes, seconds);
        }

        var hours = Mathf.FloorToInt(timeLeft / 3600);
        var minutesPastHour = Mathf.FloorToInt((timeLeft - hours * 3600) / 60);
        return string.Format(Localization.Get("timeformat_hm"), hours, minutesPastHour);
    }

    /// <summary>
    /// Minutes and seconds of a combat countdown, rounded up: 75.3 becomes 76, which is shown as 1
    /// and 16.
    /// </summary>
    public static string BuildCombatTimeLeftLabel(float timeLeft)
    {
        var timeCeil = Mathf.CeilToInt(timeLeft);
        var minutes = Mathf.FloorToInt(timeCeil / 60);
        var seconds = timeCeil - minutes * 60;

        return string.Format(Localization.Get("timeformat_combat"), minutes, seconds);
    }

    /// <summary>
    /// Like BuildTimeLeftLabel, but for a duration. Zero is shown as no time, and whole minutes or
    /// whole hours use the shorter formats: 120 gives the minute form with 2, 7260 gives hours and
    /// minutes with 2 and 1, and 7200 gives just hours with 2.
    /// </summary>
    public static string BuildRequiredTimeLabel(float time)
    {
        var timeCeil = Mathf.CeilToInt(time);

        if (timeCeil == 0)
        {
            return Localization.Get("timeformat_notime");
        }

        if (timeCeil < 60)
        {
            return string.Format(Localization.Get("timeformat_s"), timeCeil);
        }

        if (timeCeil < 3600)
        {
            var minutes = Mathf.FloorToInt(timeCeil / 60);
            var seconds = timeCeil - minutes * 60;

            if (seconds == 0)
            {
                return string.Format(Localization.Get("timeformat_m"), minutes);
            }

            return string.Format(Localization.Get("timeformat_ms"), minutes, seconds);
        }

        var hours = Mathf.FloorToInt(timeCeil / 3600);
        var minutesPastHour = Mathf.FloorToInt((timeCeil - hours * 3600) / 60);

        if (minutesPastHour == 0)
        {
            return string.Format(Localization.Get("timeformat_h"), hours);
        }

        return string.Format(Localization.Get("timeformat_hm"), hours, minutesPastHour);
    }

    /// <summary>
    /// Shows a sprite as active (white, default material) or inactive (tinted, overlay material). A
    /// null sprite is ignored.
    /// </summary>
    public static void ToggleSpriteState(UI2DSprite sprite, bool enabled, Color inactiveColor)
    {
        if (!sprite)
        {
            return;
        }
        if (enabled)
        {
            sprite.color = Color.white;

            // The material is cleared only when one is set, so an enabled sprite that already uses
            // its default material is left untouched.
            if (sprite.material != null)
            {
                sprite.material = null;
            }
        }
        else
        {
            sprite.color = inactiveColor;
            sprite.material = instance.overlayMaterial;
        }
    }

    /// <summary>
    /// Spawns a pooled particle burst for gained resources and sends it to the resource bar of that
    /// type. World positions that are off screen are ignored. A world point is lifted 2 units,
    /// projected to the viewport by the main camera, and mapped back into GUI space by guiCamera.
    /// The amount only picks an emission tier (1, 2, 3, up to 50, up to 1000, or more), so 120
    /// gives Several. The city attractors are used while their parent is active, otherwise the
    /// combat ones while theirs is; if neither is active the burst gets no target.
    /// </summary>
    public void SpawnResourceParticles(Vector3 position, int amount = 1, ResourceType type = ResourceType.Gem, bool screenSpace = false)
    {
        if (amount <= 0 || (!GameCamera.ScreenContainsPoint(position) && !screenSpace))
        {
            return;
        }

        // Prefabs and attractors are indexed by enum value minus one.
        var typeNum = (int)type - 1;
        var p = PoolManager.Pools["Particles"].Spawn(resourceParticlesPrefabs[typeNum].transform);

        p.parent = FloatingGUI.instance.floatingElementsNode;

        Vector3 particlePosition;

        if (!screenSpace)
        {
            // Scale grows with the camera scale factor, from half size to full size.
            p.localScale = Vector3.one * Mathf.Lerp(0.5f, 1, GameCamera.scaleFactor);
            particlePosition = Camera.main.WorldToViewportPoint(position + Vector3.up * 2f);
            particlePosition = guiCamera.ViewportToWorldPoint(particlePosition);
            particlePosition.z = 0;
        }
        else
        {
            p.localScale = Vector3.one;
            particlePosition = position;
            particlePosition.z = -0.5f;
        }

        p.position = particlePosition;
        EmissionControl emission;

        if (amount <= 1)
        {
            emission = EmissionControl.One;
        }
        else if (amount <= 2)
        {
            emission = EmissionControl.Two;
        }
        else if (amount <= 3)
        {
            emission = EmissionControl.Three;
        }
        else if (amount <= ratingRange)
        {
            emission = EmissionControl.Few;
        }
        else if (amount <= 1000)
        {
            emission = EmissionControl.Several;
        }
        else
        {
            emission = EmissionControl.Many;
        }

        if (cityResourceParticleAttractors != null && cityResourceParticleAttractors.Length > 0 &&
            cityResourceParticleAttractors[0].transform.parent.gameObject.activeInHierarchy)
        {
            cityResourceParticleAttractors[typeNum].Add(p.particleSystem, emission);
        }
        else if (combatResourceParticleAttractors != null && combatResourceParticleAttractors.Length > 0 &&
            combatResourceParticleAttractors[0].transform.parent.parent.gameObject.activeInHierarchy)
        {
            combatResourceParticleAttractors[typeNum].Add(p.particleSystem, emission);
        }
    }

    /// <summary>
    /// Uses the same placement and emission tiers as SpawnResourceParticles, with one mana prefab
    /// and one attractor. The burst is handed to the attractor only while the attractor is active
    /// in the hierarchy.
    /// </summary>
    public void SpawnManaParticle(Vector3 position, int amount = 1, bool screenSpace = false)
    {
        if (amount <= 0 || (!GameCamera.ScreenContainsPoint(position) && !screenSpace))
        {
            return;
        }

        var p = PoolManager.Pools["Particles"].Spawn(manaParticlePrefab);
        p.parent = FloatingGUI.instance.floatingElementsNode;

        Vector3 particlePosition;

        if (!screenSpace)
        {
            p.localScale = Vector3.one * Mathf.Lerp(0.5f, 1, GameCamera.scaleFactor);
            particlePosition = Camera.main.WorldToViewportPoint(position + Vector3.up * 2f);
            particlePosition = guiCamera.ViewportToWorldPoint(particlePosition);
            particlePosition.z = 0;
        }
        else
        {
            p.localScale = Vector3.one;
            particlePosition = position;
            particlePosition.z = -0.5f;
        }

        p.position = particlePosition;
        EmissionControl emission;

        if (amount <= 1)
        {
            emission = EmissionControl.One;
        }
        else if (amount <= 2)
        {
            emission = EmissionControl.Two;
        }
        else if (amount <= 3)
        {
            emission = EmissionControl.Three;
        }
        else if (amount <= ratingRange)
        {
            emission = EmissionControl.Few;
        }
        else if (amount <= 1000)
        {
            emission = EmissionControl.Several;
        }
        else
        {
            emission = EmissionControl.Many;
        }

        if (manaParticleAttractor.gameObject.activeInHierarchy)
        {
            manaParticleAttractor.Add(p.particleSystem, emission);
        }
    }

    // building info button
    public void BuildingInfo()
    {
        // The selection menu and the floating title are hidden before the info window opens on the
        // selected building's data, so a current building is required.
        HideSelectMenu();
        FloatingGUI.instance.HideBuildingTitle();
        GUIInfoWindow.instance.Show(currentBuilding.pData, false, GUIInfoWindow.GUIInfoWindowMode.Unit);
    }

    //building cancel
    public void BuildingCancel()
    {
        Production.CancelBuildingUpgrade(currentBuilding.pData);
    }

    // interact
    public void BuildingInteract()
    {
        if (onBuildingInteract != null)
        {
            onBuildingInteract();
        }
    }

    /// <summary>
    /// Asks for confirmation, passing Player.TDAvaliable to the popup, and loads the defense scene
    /// when the player confirms.
    /// </summary>
    public void PortalDefense()
    {
        PopupGUI.instance.ShowDefenseConfirm(
            DefenseConfirm,
            null,
            Player.TDAvaliable
        );
    }

    public void PortalPVP()
    {
        ShowPVP();
    }

    private void DefenseConfirm()
    {
        var sceneParam = new SceneParam();
        sceneParam.sceneName = "DefenseScene";

        Static.instance.LoadScene(sceneParam);
    }

    // building upgrade
    private void BuildingUpgrade()
    {
        // Starts the upgrade, then subscribes the window and menu refreshes to the upgrade-done
        // event. The menu is refreshed immediately so the cancel and finish buttons appear.
        Production.UpgradeBuilding(currentBuilding.pData);
        Production.onBuildingUpgradeDone += RefreshCurrentWindow;
        Production.onBuildingUpgradeDone += RefreshBuildingMenu;
        RefreshBuildingMenu();
    }

    // building upgrade finish now
    public void BuildingFinishUpgrade()
    {
        // Opens the info window in its finish-now mode for the selected building.
        GUIInfoWindow.instance.SetToCompleteBuildingUpgrade(currentBuilding.pData);
    }

    //selectionMenu transitionis complete
    public void SelectionTransitionComplete()
    {
        // Deactivates the panel only when its alpha is at or below 0.01, that is, when the menu
        // has faded out rather than in. Hidden buttons are reset to the origin in either case.
        if (buildingSelectionTweener.value <= 0.01f)
        {
            NGUITools.SetActive(buildingSelectionPanel.gameObject, false);
        }

        SelectionMenuResetButtonsPositions();
    }

    /// <summary>
    /// Moves each inactive selection button back to its local origin, so a button shown later
    /// starts from a known place before the grid repositions it.
    /// </summary>
    private void SelectionMenuResetButtonsPositions()
    {
        if (!buildingCancelButton.gameObject.activeInHierarchy)
        {
            buildingCancelButton.transform.localPosition = Vector3.zero;
        }

        if (!buildingUpgradeFinishButton.gameObject.activeInHierarchy)
        {
            buildingUpgradeFinishButton.transform.localPosition = Vector3.zero;
        }

        if (!buildingInteractButton.gameObject.activeInHierarchy)
        {
            buildingInteractButton.transform.localPosition = Vector3.zero;
        }

        if (!buildingInfoButton.gameObject.activeInHierarchy)
        {
            buildingInfoButton.transform.localPosition = Vector3.zero;
        }
    }

    // selection
    public void SelectBuilding(CityBuilding cityBuilding, bool showMenu)
    {
        // Tapping the construction being placed does nothing. Tapping any other building cancels
        // the construction first.
        if (currentConstruction)
        {
            if (cityBuilding == currentConstruction)
            {
                return;
            }

            CancelConstruction();
        }

        // Reselecting the same building while its menu is fully shown is ignored, so the menu does
        // not restart its fade.
        if (currentBuilding == cityBuilding && buildingSelectionTweener.value >= 1)
        {
            return;
        }

        DeselectCurrentBuilding();
        currentBuilding = cityBuilding;
        SelectCurrentBuilding();
        SelectBuilding(showMenu);
    }

    /// <summary>
    /// Installs the camera hooks for dragging and tap-to-deselect, then shows the menu. When
    /// showMenu is false and no construction is in progress, the building's interaction runs at
    /// once instead of opening the menu.
    /// </summary>
    private void SelectBuilding(bool showMenu)
    {
        gc.onTryObjectDrag = OnTryBuildingDrag;
        gc.onDragCellProgress = OnBuildingDragProgress;
        gc.onDragEnd = OnBuildingDragEnd;
        gc.onClick = AutoDeselect;

        // A building without pData gets the camera hooks but no menu.
        if (currentBuilding.pData == null)
        {
            return;
        }

        NGUITools.SetActive(buildingSelectionPanel.gameObject, true);
        RefreshSelectMenuLabels();

        if (showMenu)
        {
            buildingSelectionTweener.PlayForward();
        }
        else if (!currentConstruction)
        {
            BuildingInteract();
        }

        RefreshBuildingMenu();
    }

    public void RefreshBuildingMenu()
    {
        if (!currentBuilding)
        {
            return;
        }

        RefreshBuildingMenu(currentBuilding.pData);
    }

    // refresh selection menu labels - left low corner
    public void RefreshSelectMenuLabels()
    {
        if (!currentBuilding || currentBuilding.pData == null)
        {
            return;
        }

        // Relocalizes the label to get its format string, then fills in the building name and
        // level. A building at level 0 shows only its name.
        buildingSelectionLabel.Localize();
        var buildingName = Localization.Get((ID)currentBuilding.data.ID + "_name");
        buildingSelectionLabel.text = currentBuilding.pData.level > 0 ? string.Format(buildingSelectionLabel.text, buildingName, currentBuilding.pData.level) : buildingName;
    }

    // refresh selection menu features based on currtent building dmand, mine, etc.
    private void RefreshBuildingMenu(PBuilding b)
    {
        // Chooses the interact action by building ID, or by the building being a Mine. Only the
        // actions that open a window also hide the menu when used.
        if (!currentBuilding || currentBuilding.data == null || currentBuilding.pData == null)
        {
            return;
        }

        if (currentBuilding.data.ID == 43) // barracks
        {
            SetBuildingSelectionMenu(GUIBarrackWindow.instance.Show, true);
        }
        else if (currentBuilding.data.ID == (int)ID.BuildingLab)
        {
            SetBuildingSelectionMenu(GUILabWindow.instance.Show, true);
        }
        else if (currentBuilding.data.ID == (int)ID.BuildingPortal)
        {
            SetBuildingSelectionMenu(ShowMapMenu, true);
        }
        else if (currentBuilding.data.ID == (int)ID.Building_T1_Castle)
        {
            SetBuildingSelectionMenu(ShowCastleMenu, true);
        }
        else if (currentBuilding.data.ID == 34) // mage
        {
            SetBuildingSelectionMenu(ShowMageTowerMenu, true);
        }
        else if (currentBuilding.data.ID == (int)ID.BuildingHeroCamp)
        {
            SetBuildingSelectionMenu(ShowHeroInfo, true);
        }
        else if ((currentBuilding as Mine))
        {
            SetBuildingSelectionMenu(MineCollect, false);
        }
        else
        {
            SetBuildingSelectionMenu(null, false);
        }

        // For ID 127 the stored action is replaced by ShowPVP after the menu has been built, so
        // BuildingInteract opens PvP; the portal PvP button is also shown for this ID.
        if (currentBuilding.data.ID == 127)
        {
            onBuildingInteract = ShowPVP;
        }
    }

    private void SetInteractionIcon(UI2DSprite sprite, Sprite icon = null)
    {
        if (icon == null)
        {
            icon = interactionDefaultIcon;
        }

        var aspect = icon.rect.width / icon.rect.height;
        sprite.sprite2D = icon;
        sprite.width = Mathf.RoundToInt(aspect * sprite.height);
    }

    /// <summary>
    /// Builds the selection menu for currentBuilding: it shows or hides the info, cancel, interact,
    /// portal, rating and finish buttons, subscribes the per-tick label refreshes, and stores the
    /// interact action. When hideSelectionMenuOnInteract is true, the action is followed by hiding
    /// the menu and the floating title. The parameter shadows the field, and the field is written
    /// only at the end.
    /// </summary>
    private void SetBuildingSelectionMenu(EventHandler onBuildingInteract, bool hideSelectionMenuOnInteract)
    {
        var upgradeInProgress = Production.BuildingIsCurrentlyUpgrading(currentBuilding.pData);
        var busy = Production.BuildingIsCurrentlyBusy(currentBuilding.pData);
        var canUpgrade = Production.BuildingUpgradeIsAvailable(currentBuilding.pData) && !upgradeInProgress;

        // For city walls: with a single wall selected and a same-ID neighbour on its border, the
        // action selects the whole row. Once a row is selected (two or more entries in
        // currentBuildings), the action rotates the row instead.
        if (currentBuilding.data.ID == (int)ID.CityWall)
        {
            // ROW
            if (currentBuildings.Count < 2)
            {
                if (BuildingGotRow())
                {
                    onBuildingInteract = SelectRow;
                }
            }
            else
            {
                onBuildingInteract = RotateRow;
            }
        }

        SetInteractionIcon(infoButton, canUpgrade ? upgradeSprite : infoSprite);
        // The info button is hidden for the portal, the castle and buildings at level 0.
        NGUITools.SetActive(buildingInfoButton.gameObject,
            currentBuilding.pData != null && currentBuilding.data.ID != (int)ID.BuildingPortal && currentBuilding.data.ID != (int)ID.Building_T1_Castle && currentBuilding.pData.level != 0);
        NGUITools.SetActive(buildingCancelButton.gameObject, upgradeInProgress);
        // The interact button needs an action and a built building; the portal needs only an
        // action.
        NGUITools.SetActive(buildingInteractButton.gameObject,
            onBuildingInteract != null && (currentBuilding.data.ID == (int)ID.BuildingPortal || (currentBuilding.pData != null && currentBuilding.pData.level != 0)));
        // The portal defense button stays hidden until the defense tutorial is complete.
        NGUITools.SetActive(portalDefenseButton.gameObject,
            (currentBuilding.data.ID == (int)ID.BuildingPortal) && PPlayer.tutorialComplete.ContainsKey(TutorialLines.defTutor) && PPlayer.tutorialComplete[TutorialLines.defTutor]);
        NGUITools.SetActive(portalPVPButton.gameObject, currentBuilding.data.ID == 127);
        NGUITools.SetActive(ratingButton.gameObject, currentBuilding.data.ID == (int)ID.Building_T1_Castle);

        if ((currentBuilding as Mine))
        {
            SetInteractionIcon(resCollectIcon, resourceSprite[(int)(currentBuilding as Mine).data.resorceType - 1]);
            NGUITools.SetActive(resCollectIcon.gameObject, true);
            NGUITools.SetActive(mineResourceCountLabel.gameObject, true);
            NGUITools.SetActive(interactionIcon.gameObject, false);
            RefreshMineResourceLabel();
            // Removing the handler before adding it keeps a single subscription when the menu is
            // rebuilt.
            Production.onTick -= RefreshMineResourceLabel;
            Production.onTick += RefreshMineResourceLabel;
        }
        else
        {
            SetInteractionIcon(interactionIcon, currentBuilding.data.interactIcon);
            NGUITools.SetActive(resCollectIcon.gameObject, false);
            NGUITools.SetActive(mineResourceCountLabel.gameObject, false);
            NGUITools.SetActive(interactionIcon.gameObject, true);
        }

        // The boost price label and the finish-now button appear while the building is upgrading
        // or busy. From then on, RefreshBoostLabel updates the price every tick.
        if (currentBuilding.pData != null && (upgradeInProgress || busy))
        {
            RefreshBoostLabel();
            Production.onTick -= RefreshBoostLabel;
            Production.onTick += RefreshBoostLabel;
            NGUITools.SetActive(buildingUpgradeFinishButton.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(buildingUpgradeFinishButton.gameObject, false);
        }

        SelectionMenuResetButtonsPositions();
        buildingSelectionGrid.Reposition();
        this.onBuildingInteract = onBuildingInteract;

        if (hideSelectionMenuOnInteract)
        {
            this.onBuildingInteract += HideSelectMenu;
            this.onBuildingInteract += FloatingGUI.instance.HideBuildingTitle;
        }
    }

    private void RefreshMineResourceLabel()
    {
        // Tick handler that unsubscribes itself once the selection is no longer a mine with data.
        if (currentBuilding == null || currentBuilding.pData == null || (currentBuilding as Mine) == null)
        {
            Production.onTick -= RefreshMineResourceLabel;
            return;
        }

        mineResourceCountLabel.text = (currentBuilding.pData as PMine).resourceAmount.ToString();
    }

    /// <summary>
    /// Tick handler for the finish-now price, which converts the remaining time of whatever
    /// occupies the building into gems. When nothing is running any more, it unsubscribes and
    /// rebuilds the menu, which hides the finish button. A busy building that is none of the listed
    /// kinds leaves the label unchanged.
    /// </summary>
    private void RefreshBoostLabel()
    {
        if (currentBuilding == null || currentBuilding.pData == null)
        {
            Production.onTick -= RefreshBoostLabel;
            return;
        }

        var upgradeInProgress = Production.BuildingIsCurrentlyUpgrading(currentBuilding.pData);
        var busy = Production.BuildingIsCurrentlyBusy(currentBuilding.pData);

        if (!upgradeInProgress && !busy)
        {
            Production.onTick -= RefreshBoostLabel;
            RefreshBuildingMenu(currentBuilding.pData);
            return;
        }

        if (upgradeInProgress)
        {
            buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetBuildingUpgradeTime(currentBuilding.pData)).ToString();
        }
        else if (currentBuilding.pData is PHeroCamp)
        {
            buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetHeroRespawnTime((PHeroCamp)currentBuilding.pData)).ToString();
        }
        else if (currentBuilding.pData is PLab)
        {
            buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetUnitUpgradeTime((PLab)currentBuilding.pData)).ToString();
        }
        else if (currentBuilding.pData is PMageTower)
        {
            buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetSpellUpgradeTime((PMageTower)currentBuilding.pData)).ToString();
        }
        else if (currentBuilding.pData is PBarrack)
        {
            buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetTotalTrainingTime((PBarrack)currentBuilding.pData)).ToString();
        }
    }

    /// <summary>
    /// Removes every hook the selection installed (camera drag and click, tick refreshes) and fades
    /// the panel out. The building itself stays selected.
    /// </summary>
    private void HideSelectMenu()
    {
        gc.onTryObjectDrag = null;
        gc.onDragCellProgress = null;
        gc.onDragEnd = null;
        gc.onClick = null;
        Production.onTick -= RefreshBoostLabel;
        Production.onTick -= RefreshMineResourceLabel;

        buildingSelectionTweener.PlayReverse();
    }

    //curr building click
    private Transform OnTryBuildingDrag(out Vector3 dragPoint)
    {
        // Camera drag hook: a drag starts only on the island of a selected building.
        if (currentBuilding == null)
        {
            dragPoint = Vector3.zero;
            return null;
        }

        // The main building joins the drag set, so a single building drags like a row of one.
        if (!currentBuildings.Contains(currentBuilding))
        {
            currentBuildings.Add(currentBuilding);
        }

        gc.onClick = AutoDeselect;
        var ray = gc.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        // Two passes over the hits. First, a ground collider whose transform is a selected
        // building's island wins; failing that, a clickable collider that is such an island and
        // whose parent is not ground. Either way every selected building is interrupted, its
        // island position and center are saved in case the drop is refused, and the main island is
        // returned as the drag target.
        var hits = Physics.RaycastAll(ray, 500, LayersManager.clickableMask | LayersManager.groundMask);

        foreach (var hit in hits)
        {
            if (LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.groundMask) &&
                currentBuildings.Find(b => b.transform.parent == hit.collider.transform))
            {
                dragPoint = hit.point;
                buildingOrigin = new Vector3[currentBuildings.Count];
                buildingTransformOrigin = new Vector3[currentBuildings.Count];

                for (int i = 0; i < currentBuildings.Count; i++)
                {
                    currentBuildings[i].Interrupt();
                    buildingOrigin[i] = currentBuildings[i].transform.parent.collider.bounds.center;
                    buildingTransformOrigin[i] = currentBuildings[i].transform.parent.position;
                }

                return currentBuilding.transform.parent;
            }
        }

        foreach (var hit in hits)
        {
            if (LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.clickableMask) &&
                currentBuildings.Find(b => b.transform.parent == hit.collider.transform) &&
                !LayersManager.IsInLayerMask(hit.collider.transform.parent.gameObject, LayersManager.groundMask))
            {
                dragPoint = hit.point;
                buildingOrigin = new Vector3[currentBuildings.Count];
                buildingTransformOrigin = new Vector3[currentBuildings.Count];

                for (int i = 0; i < currentBuildings.Count; i++)
                {
                    currentBuildings[i].Interrupt();
                    buildingOrigin[i] = currentBuildings[i].transform.parent.collider.bounds.center;
                    buildingTransformOrigin[i] = currentBuildings[i].transform.parent.position;
                }

                return currentBuilding.transform.parent;
            }
        }

        // With no selected island under the pointer, returning null tells the camera not to drag.
        dragPoint = Vector3.zero;
        return null;
    }

    /// <summary>
    /// Camera tap hook. Taps are ignored while a construction is being placed.
    /// </summary>
    public void AutoDeselect()
    {
        if (currentConstruction)
        {
            return;
        }

        DeselectCurrentBuilding();
        HideSelectMenu();
    }

    /// <summary>
    /// Drag progress hook: updates the first selected building's drag visuals and reruns the
    /// integrity check, storing the result in allow for the drop.
    /// </summary>
    private bool OnBuildingDragProgress()
    {
        if (!currentBuildings.Contains(currentBuilding))
        {
            currentBuildings.Add(currentBuilding);
        }

        currentBuildings[0].OnDragProgress(true);
        return allow = TownIntegrityCheck();
    }

    /// <summary>
    /// Returns the island footprint widened by 0.51 in x and 0.6 in z, with height 1, so that
    /// GetNodesInArea also returns grid nodes just outside the island. Callers expect exactly
    /// ((islandSize + 1) * 2) squared nodes from it, for example 36 for island size 2.
    /// </summary>
    private Bounds GetBorderBounds(Transform t)
    {
        var size = ((BoxCollider)t.collider).size;
        return new Bounds(t.collider.bounds.center,
            new Vector3(size.x + 0.5f + 0.01f, 1, size.z + 0.5f + 0.1f));
    }

    private Bounds GetIslandBounds(Transform t)
    {
        return t.collider.bounds;
    }

    /// <summary>
    /// During construction the drop only recolors the ghost by validity; the ghost is placed on
    /// confirm. Otherwise, an accepted drop that moved the first building commits the move and
    /// rescans the pathfinding graph. Anything else puts every selected island back where the drag
    /// began.
    /// </summary>
    private void OnBuildingDragEnd()
    {
        if (currentConstruction)
        {
            GameCamera.ChangeBuildingColor(currentConstructionTransform.parent, OnBuildingDragProgress());
            return;
        }

        // The moved transform is the island when the building's parent is on the ground layer,
        // otherwise the building itself. Only the first selected building is compared.
        var t = LayersManager.IsInLayerMask(currentBuildings[0].transform.parent.gameObject, LayersManager.groundMask) ? currentBuildings[0].transform.parent :
            currentBuildings[0].transform;

        if (allow && t.position != buildingTransformOrigin[0])
        {
            SelectCurrentBuilding();
            currentBuilding.OnDragFinished();
            RefreshBuildingMenu();
            AstarPath.active.Scan();
        }
        else
        {
            SelectCurrentBuilding();

            for (int i = 0; i < currentBuildings.Count; i++)
            {
                currentBuildings[i].transform.parent.position = buildingTransformOrigin[i];
            }

            currentBuilding.OnDragFinished();
        }
    }

    /// <summary>
    /// Drops the four corners of a square, row-major node list so that only edge-adjacent
    /// neighbours count. Indices are removed from the highest down, so earlier indices stay valid:
    /// with 36 nodes (side 6) it removes 35, then 30, then 5, then 0. A null or empty list is left
    /// alone.
    /// </summary>
    private void CutCornerNodes(List<GraphNode> nodes)
    {
        if (nodes == null || nodes.Count == 0)
        {
            return;
        }

        var side = (int)Mathf.Sqrt(nodes.Count);
        nodes.RemoveAt(nodes.Count - 1);
        nodes.RemoveAt(nodes.Count - side + 1);
        nodes.RemoveAt(side - 1);
        nodes.RemoveAt(0);
    }

    /// <summary>
    /// Debug aid: places a pooled cube at the node and despawns it after one second.
    /// </summary>
    public static void ShowGridNode(GraphNode node)
    {
        PoolManager.Pools["Particles"].Despawn(PoolManager.Pools["Particles"].Spawn("_debug_renderer_cube", (Vector3)node.position, Quaternion.identity), 1.0f);
    }

    /// <summary>
    /// Clears the unit reference of every node inside the scene bounds, then lets
    /// Utils.ApplyNavArea stamp each city building onto the nodes under its island. Returns true if
    /// that call reported true for any building, which TownIntegrityCheck treats as a failed
    /// layout. Returns false when the scene has no nodes.
    /// </summary>
    private bool ApplyTownUnitsToGrid()
    {
        var g = AstarPath.active.astarData.gridGraph;
        var nodes = g.GetNodesInArea(Static.sceneBounds);

        if (nodes.Count == 0)
        {
            return false;
        }

        foreach (var node in nodes)
        {
            node.unit = null;
        }

        var res = false;

        foreach (var cb in CityBuilding.buildingList)
        {
            if (Utils.ApplyNavArea(GetIslandBounds(cb.transform.parent), cb))
            {
                res = true;
            }
        }

        return res;
    }

    /// <summary>
    /// Breadth-first walk over buildings that touch through their island borders, starting from the
    /// first PBuilding. The layout passes only if every PBuilding is reached. Level-0 buildings can
    /// be reached but do not spread the walk further. A border whose node count is not side squared
    /// fails the check at once.
    /// </summary>
    private bool TownIntegrityCheck(bool tryToFix = false)
    {
        var allBuildings = PItem.GetAll<PBuilding>();
        var g = AstarPath.active.astarData.gridGraph;

        if (ApplyTownUnitsToGrid())
        {
            return false;
        }

        var chain = new Dictionary<PBuilding, bool>();
        var used = new Dictionary<PBuilding, bool>();

        for (int i = 0; i < allBuildings.Count; i++)
        {
            chain.Add(allBuildings[i], false);
            used.Add(allBuildings[i], false);
        }

        bool notFinished;
        var close = new List<PBuilding>();
        var open = new List<PBuilding>();

        // The walk starts from index 0, so at least one PBuilding must exist.
        close.Add(allBuildings[0]);
        chain[allBuildings[0]] = true;

        do
        {
            notFinished = false;

            foreach (var cb in close)
            {
                if (cb.level == 0)
                {
                    continue;
                }

                var borderNodes = g.GetNodesInArea(GetBorderBounds(cb.unit.transform.parent));

                // Expected node count of the widened border: island size 2 gives side 6 and 36
                // nodes.
                var side = ((cb.unit.data as CityBuildingData).data.islandSize + 1) * 2;

                if (side * side != borderNodes.Count)
                {
                    return false;
                }

                CutCornerNodes(borderNodes);

                foreach (var node in borderNodes)
                {
                    // Empty nodes and the building's own nodes do not count as neighbours.
                    if (!node.unit || node.unit == cb.unit)
                    {
                        continue;
                    }

                    var otherPB = node.unit.pData as PBuilding;

                    if (node.unit.pData == null || open.Contains(otherPB) || close.Contains(otherPB) || used[otherPB])
                    {
                        continue;
                    }

                    open.Add(otherPB);
                    chain[otherPB] = true;
                    notFinished = true;
                }

                used[cb] = true;
            }

            // The buildings found in this round become the next round's frontier. The loop stops
            // after a round that adds nothing.
            close.Clear();
            close.AddRange(open);
            open.Clear();
        } while (notFinished);

        var res = !chain.ContainsValue(false);

        // A construction must also touch an existing building: some node on its border must hold a
        // unit with pData, otherwise the placement is refused.
        if (res && currentConstruction)
        {
            var borderNodes = g.GetNodesInArea(GetBorderBounds(currentConstruction.transform.parent));
            var side = ((currentConstructionUnit.data as CityBuildingData).data.islandSize + 1) * 2;

            if (side * side != borderNodes.Count)
            {
                return false;
            }

            CutCornerNodes(borderNodes);
            res = false;

            foreach (var node in borderNodes)
            {
                if (node.unit && node.unit.pData != null)
                {
                    res = true;
                    break;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Rescans and restamps the grid, then reports whether any edge-adjacent border node holds
    /// another building with the same data id, which is what lets a wall start a row.
    /// </summary>
    private bool BuildingGotRow()
    {
        var pb = currentBuilding.pData;
        var gg = AstarPath.active.astarData.gridGraph;
		
        gg.active.Scan();
        ApplyTownUnitsToGrid();

        var borderNodes = gg.GetNodesInArea(GetBorderBounds(currentBuilding.transform.parent));
        CutCornerNodes(borderNodes);
        foreach (var node in borderNodes)
        {
            if (node.unit && node.unit.pData != pb && node.unit.pData.id == pb.id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Collects the longest straight run of same-id buildings through the selection. Runs along +x
    /// and -x go into one list and runs along +z and -z into another; the longer list wins, and the
    /// z list wins a tie. Its buildings plus the main building become currentBuildings and are
    /// shown as selected.
    /// </summary>
    private void SelectRow()
    {
        var row1 = new List<PBuilding>();
        var row2 = new List<PBuilding>();
        var row = new List<PBuilding>();
        var pb = currentBuilding.pData;
        var gg = AstarPath.active.astarData.gridGraph;

        ApplyTownUnitsToGrid();
        RowDigSearch(new Vector3(1, 0, 0), pb.id, gg, row1);
        RowDigSearch(new Vector3(-1, 0, 0), pb.id, gg, row1);
        RowDigSearch(new Vector3(0, 0, 1), pb.id, gg, row2);
        RowDigSearch(new Vector3(0, 0, -1), pb.id, gg, row2);
        row = row1.Count > row2.Count ? row1 : row2;

        foreach (var b in row)
        {
            var cb = b.unit as CityBuilding;
            currentBuildings.Add(cb);
        }

        currentBuildings.Add(currentBuilding);
        SelectCurrentBuilding();
        RefreshBuildingMenu();
    }

    /// <summary>
    /// Turns the selected row a quarter turn around the main building: an offset of +2 in x becomes
    /// -2 in z, -2 in z becomes -2 in x, -2 in x becomes +2 in z, and +2 in z becomes +2 in x.
    /// TryPlaceRows then looks for a valid spot. On success the walls update; otherwise every
    /// island returns to its old position and a warning is shown.
    /// </summary>
    private void RotateRow()
    {
        var offsetsToMain = new Vector3[currentBuildings.Count];
        var tOrigins = new Vector3[currentBuildings.Count];

        for (int i = 0; i < offsetsToMain.Length; i++)
        {
            offsetsToMain[i] = currentBuildings[i].transform.parent.position - currentBuilding.transform.parent.position;
        }

        for (int i = 0; i < currentBuildings.Count; i++)
        {
            tOrigins[i] = currentBuildings[i].transform.parent.position;
            var ofs = offsetsToMain[i];

            if (ofs.x > 0)
            {
                currentBuildings[i].transform.parent.position = currentBuilding.transform.parent.position + new Vector3(0, 0, -ofs.x);
            }
            else if (ofs.z < 0)
            {
                currentBuildings[i].transform.parent.position = currentBuilding.transform.parent.position + new Vector3(ofs.z, 0, 0);
            }
            else if (ofs.x < 0)
            {
                currentBuildings[i].transform.parent.position = currentBuilding.transform.parent.position + new Vector3(0, 0, -ofs.x);
            }
            else if (ofs.z > 0)
            {
                currentBuildings[i].transform.parent.position = currentBuilding.transform.parent.position + new Vector3(ofs.z, 0, 0);
            }
        }

        // Offsets are measured again after the turn, because TryPlaceRows works from them.
        for (int i = 0; i < offsetsToMain.Length; i++)
        {
            offsetsToMain[i] = currentBuildings[i].transform.parent.position - currentBuilding.transform.parent.position;
        }

        if (TryPlaceRows(offsetsToMain))
        {
            CityWall.UpdateAllWalls();
        }
        else
        {
            for (int i = 0; i < currentBuildings.Count; i++)
            {
                currentBuildings[i].transform.parent.position = tOrigins[i];
            }

            TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
        }
    }

    /// <summary>
    /// Tries the main building's current integer position, then square rings around it up to 5
    /// cells out. Each ring walks the bottom and top rows from left to right, then the left and
    /// right columns from bottom to top. The first position that passes TownIntegrityCheck is kept.
    /// On failure it returns false with the islands at the last position tried, which RotateRow
    /// then undoes.
    /// </summary>
    private bool TryPlaceRows(Vector3[] siblingsOffsets)
    {
        int x, z;
        int xLeft, xRight;
        int zBottom, zTop;

        var currLevel = 0;

        var masterX = (int)currentBuilding.transform.parent.position.x;
        xRight = masterX;
        xLeft = masterX;
        x = masterX;

        var masterZ = (int)currentBuilding.transform.parent.position.z;
        zTop = masterZ;
        zBottom = masterZ;
        z = masterZ;

        if (TryPlaceRow(new Vector3(x, 0, z), siblingsOffsets))
        {
            return true;
        }

        while (currLevel < 5)
        {
            xLeft -= 1;
            zBottom -= 1;
            xRight += 1;
            zTop += 1;
            currLevel += 1;

            z = zBottom;
            x = xLeft;

            while (x <= xRight)
            {
                if (TryPlaceRow(new Vector3(x, 0, z), siblingsOffsets))
                {
                    return true;
                }

                x += 1;
            }

            z = zTop;
            x = xLeft;

            while (x <= xRight)
            {
                if (TryPlaceRow(new Vector3(x, 0, z), siblingsOffsets))
                {
                    return true;
                }

                x += 1;
            }

            x = xLeft;
            z = zBottom;

            while (z <= zTop)
            {
                if (TryPlaceRow(new Vector3(x, 0, z), siblingsOffsets))
                {
                    return true;
                }

                z += 1;
            }

            x = xRight;
            z = zBottom;

            while (z <= zTop)
            {
                if (TryPlaceRow(new Vector3(x, 0, z), siblingsOffsets))
                {
                    return true;
                }

                z += 1;
            }
        }
		
        return false;
    }
	
    /// <summary>
    /// Moves the main island to position and each selected island to that position minus its
    /// offset, then runs the integrity check on the result.
    /// </summary>
    private bool TryPlaceRow(Vector3 position, Vector3[] siblingsOffsets)
    {
        currentBuilding.transform.parent.position = position;

        for (int i = 0; i < siblingsOffsets.Length; i++)
        {
            currentBuildings[i].transform.parent.position = currentBuilding.transform.parent.position - siblingsOffsets[i];
        }

        return TownIntegrityCheck();
    }
	
    /// <summary>
    /// Steps the main island's bounds by offset again and again and counts consecutive islands
    /// whose first node holds a building with the given id, stopping at the first gap. Example:
    /// offset (1,0,0) with matching buildings at +1 and +2 in x and none at +3 returns 2. Each
    /// found building is added to outputList once.
    /// </summary>
    private int RowDigSearch(Vector3 offset, int id, GridGraph gridGraph, List<PBuilding> outputList = null)
    {
        var finalBounds = GetIslandBounds(currentBuilding.transform.parent);
        var count = 0;

        while (true)
        {
            finalBounds.center += offset;
            var g = gridGraph.GetNodesInArea(finalBounds);
            if (g != null && g.Count > 0 && g[0].unit && g[0].unit.pData != null && g[0].unit.pData.id == id)
            {
                if (outputList != null && !outputList.Contains(g[0].unit.pData as PBuilding))
                {
                    outputList.Add(g[0].unit.pData as PBuilding);
                }

                count++;
            }
            else
            {
                return count;
            }
        }
    }
		
    /// <summary>
    /// Finds the portal's PBuilding, moves the main camera to it and selects it with the menu
    /// shown. A portal building must exist.
    /// </summary>
    public void PortalButton()
    {
        var pb = PItem.GetAll<PBuilding>().Find(b => b.id == (int)ID.BuildingPortal);
        var cb = pb.unit as CityBuilding;
        Static.instance.MainCamera.Show(cb.centerPosition - Vector3.up * 4f * GameCamera.zoom);
        SelectBuilding(cb, true);
    }

    // all episodes map menu

    public void ShowMapMenu()
    {
        HideSelectMenu();
        // Till the combat tutorial is won the map is a new player's only way on: it has no close.
        scrollMenu.Show(false, Player.combatTutorialComplete, false, true, null, null, HideMapMenu);
        mapMenuToggle.value = true;
        // Both tick handlers are removed before being added, so reopening the map never stacks
        // subscriptions. The map is rebuilt and relabelled now, and then on every tick until
        // HideMapMenu runs.
        Production.onTick -= ShowEpisodeMap;
        Production.onTick -= RefreshMapLabels;
        ShowEpisodeMap();
        Production.onTick += ShowEpisodeMap;
        RefreshMapLabels();
        Production.onTick += RefreshMapLabels;
        scrollMenu.ShowPrevNext(false, false);
    }

    // refresh resourses counter on map
    public void RefreshMapLabels()
    {
        // Shows the token count and the title of the highest unlocked episode.
        navcoinLabel.text = PPlayer.resources[ResourceType.Token].ToString();
        scrollMenu.titleLabel.localize.key = Static.instance.story.episodes[Player.unlockedEpisode].name;
        scrollMenu.titleLabel.Localize();
    }

    public void HideMapMenu()
    {
        Production.onTick -= ShowEpisodeMap;
        Production.onTick -= RefreshMapLabels;
        mapMenuToggle.value = false;
        DeselectCurrentBuilding();
    }

    /// <summary>
    /// Decides whether a map island may be entered, using the same rules as ShowEpisodeMap. Before
    /// the random-map lock is passed every island is open. After that, an island is open only while
    /// its unlock time lies in the future; an expired entry is removed, and for the random island
    /// (levelIndex below 0) its saved scenario is removed too. A locked island asks Production to
    /// pay its token price, or the random-map gold price, and records the pending unlock in
    /// Player.unlockWait. An open island loads its scene, or ExploreNextGen when none is set,
    /// unless the player has no army.
    /// </summary>
    public void EpisodeButton(int episodeIndex, int levelIndex)
    {
        var code = ExploreSManager.getScenID(episodeIndex, levelIndex);
        IslandIcon.IconState state = IslandIcon.IconState.locked;

        if (!Player.checkProgress(Static.instance.story.randomMapLock))
        {
            state = IslandIcon.IconState.active;
        }
        else if (PPlayer.scenariosUnlock.ContainsKey(code))
        {
            if (PPlayer.scenariosUnlock[code] > Production.currentTimestamp)
            {
                state = IslandIcon.IconState.active;
            }
            else
            {
                PPlayer.scenariosUnlock.Remove(code);

                if (levelIndex < 0)
                {
                    PPlayer.savedScenarios.Remove(code);
                }
            }
        }

        if (state == IslandIcon.IconState.locked)
        {
            var rp = new EnumDictionary();

            if (levelIndex >= 0)
            {
                rp[ResourceType.Token] = Static.instance.story.episodes[episodeIndex].pathNodes[levelIndex].navPrice;
            }
            else
            {
                rp[ResourceType.Gold] = GamePricing.randomUnlockPrice;
            }

            Static.instance.Player.unlockWait = new Vector2(episodeIndex, levelIndex);
            Production.instance.Pay(rp, Static.instance.Player.unlockEpisode);
        }
        else
        {
            if (Production.noArmy)
            {
                TextGUI.instance.ShowMessage("gui_warning_noarmy", TextGUI.Colors.Red);
                return;
            }

            var scene = levelIndex >= 0 ? Static.instance.story.episodes[episodeIndex].pathNodes[levelIndex].sceneName : Static.instance.story.episodes[episodeIndex].randomSceneName;
            var sceneParam = new SceneParam();
            sceneParam.sceneName = string.IsNullOrEmpty(scene) ? "ExploreNextGen" : scene;
            ExploreSManager.currentEpisode = episodeIndex;
            ExploreSManager.currentLevel = levelIndex;
            HideMapMenu();
            Static.instance.LoadScene(sceneParam);
        }
    }

    /// <summary>
    /// Shows the unlocked episodes plus one more, capped by the story's episode count: unlocked
    /// index 2 with 5 episodes shows maps 0 to 3. The map objects are rebuilt only when that count
    /// changes. The island icons are re-evaluated on every call, and ShowMapMenu makes such a call
    /// every tick.
    /// </summary>
    public void ShowEpisodeMap()
    {
        var currentEIndex = Player.unlockedEpisode;
        var mapCount = Mathf.Min(Static.instance.story.episodes.Count, currentEIndex + 2);

        if (mapNode.childCount != mapCount)
        {
            while (mapNode.childCount > 0)
            {
                DestroyImmediate(mapNode.GetChild(0).gameObject);
            }

            var cellW = mapNode.GetComponent<UIGrid>().cellWidth;

            for (int i = 0; i < mapCount; i++)
            {
                if (!PPlayer.episodeProgress.ContainsKey(i))
                {
                    PPlayer.episodeProgress[i] = 0;
                }

                MapEpisode episode = Static.instance.story.episodes[i];
                var o = (GameObject)Instantiate(episode.mapPrefab);
                o.transform.parent = mapNode;
                o.transform.localPosition = new Vector3(i * cellW, 0, 0);
                o.transform.localScale = Vector3.one;
            }
        }

        for (int i = 0; i < mapCount; i++)
        {
            if (!PPlayer.episodeProgress.ContainsKey(i))
            {
                PPlayer.episodeProgress[i] = 0;
            }

            var icons = mapNode.GetChild(i).GetComponentsInChildren<IslandIcon>();
            foreach (var icon in icons)
            {
                // The state starts as locked and is opened by the same rules as EpisodeButton.
                // Then a random island is hidden before the random-map lock, a level below the
                // episode's progress is complete, and a later episode or a level past the progress
                // is only a project. The level equal to the progress keeps its locked or active
                // state.
                var iconState = IslandIcon.IconState.locked;
                var code = ExploreSManager.getScenID(i, icon.levelIndex);

                if (!Player.checkProgress(Static.instance.story.randomMapLock))
                {
                    iconState = IslandIcon.IconState.active;
                }
                else if (PPlayer.scenariosUnlock.ContainsKey(code))
                {
                    if (PPlayer.scenariosUnlock[code] > Production.currentTimestamp)
                    {
                        iconState = IslandIcon.IconState.active;
                    }
                    else
                    {
                        PPlayer.scenariosUnlock.Remove(code);
                    }
                }
                else if (icon.levelIndex < 0)
                {
                    PPlayer.savedScenarios.Remove(code);
                }
                if (icon.levelIndex < 0 && !Player.checkProgress(Static.instance.story.randomMapLock))
                {
                    iconState = IslandIcon.IconState.hidden;
                }
                else
                    if (icon.levelIndex >= 0 && icon.levelIndex < PPlayer.episodeProgress[i])
                    {
                        iconState = IslandIcon.IconState.complete;
                    }
                    else
                        if (i > currentEIndex || icon.levelIndex > PPlayer.episodeProgress[i])
                        {
                            iconState = IslandIcon.IconState.project;
                        }

                // The price shown is the seconds left on an active timed unlock, the unlock cost
                // on a locked island, and -1 otherwise.
                var price = -1;

                if (iconState == IslandIcon.IconState.active&&Player.checkProgress(Static.instance.story.randomMapLock))
                {
                    price = (int)(PPlayer.scenariosUnlock[code] - Production.currentTimestamp);
                }
                else if (iconState == IslandIcon.IconState.locked)
                {
                    price = icon.levelIndex >= 0 ? Static.instance.story.episodes[i].pathNodes[icon.levelIndex].navPrice : GamePricing.randomUnlockPrice;
                }

                icon.SetIsland(iconState, price, icon.levelIndex >= 0 ? resourceSprite[5] : resourceSprite[3]);

                icon.episodeIndex = i;
            }
        }
    }

    // city menu button
    public void ShowCityMenu()
    {
        // Closes every combat and explore view before marking the city open.
        // Production.InitialSetup runs last.
        HideCombatFinalMenu();
        HideCombatMenu();
        HideExploreMenu();
        ShowResourceBars();
        cityMenuToggle.value = true;
        NGUITools.SetActive(buildingSelectionPanel.gameObject, false);
        Production.InitialSetup();
    }

    /// <summary>
    /// Shows the city resource bars and follows resource changes, or hides the bars and stops
    /// following. Unsubscribing before subscribing keeps a single handler.
    /// </summary>
    public void ShowResourceBars(bool enabled = true)
    {
        NGUITools.SetActive(resourceBarsRoot, enabled);

        if (enabled)
        {
            Production.onResourceChange -= ResourceChange;
            Production.onResourceChange += ResourceChange;
            RefreshResourceBars();
            RefreshResourceBarsLimits();
        }
        else
        {
            Production.onResourceChange -= ResourceChange;
        }
    }

    /// <summary>
    /// Bars are indexed by resource enum value minus one; resources past the last bar are skipped.
    /// </summary>
    public void RefreshResourceBars()
    {
        foreach (var pair in PPlayer.resources)
        {
            var barIndex = (int)pair.Key - 1;

            if (barIndex >= cityResourceBars.Length)
            {
                continue;
            }
			else{
            	cityResourceBars[barIndex].InstantSet(pair.Value);  
			}
        }
    }

    /// <summary>
    /// Animates each bar toward its current value and sets its cap from Production.resourceLimits,
    /// which must hold every resource key the player has.
    /// </summary>
    public void RefreshResourceBarsLimits()
    {
        foreach (var pair in PPlayer.resources)
        {
            var barIndex = (int)pair.Key - 1;

            if (barIndex >= cityResourceBars.Length)
            {
                continue;
            }
			else{
            	cityResourceBars[barIndex].NewValue(pair.Value);
				cityResourceBars[barIndex].SetLimit(Production.resourceLimits[pair.Key]);
			}
        }
    }

    public void HideCityMenu()
    {
        scrollMenu.HideInstant();
        cityMenuToggle.value = false;
    }

    /// <summary>
    /// A type whose value exceeds the bar count is ignored; otherwise the bar at index value minus
    /// one is animated.
    /// </summary>
    private void ResourceChange(ResourceType type, int newValue)
    {
        if ((int)type > cityResourceBars.Length)
        {
            return;
        }
		else{
        	cityResourceBars[(int)type - 1].NewValue(newValue);  
		}
    }

    public void MineCollect()
    {
        MineCollect(currentBuilding as Mine);
    }

    /// <summary>
    /// Collects the mine's stock into the player's resources and flies particles of the mine's type
    /// out of it, with the burst size based on the amount received.
    /// </summary>
    public void MineCollect(Mine mine)
    {
        if (mine == null)
        {
            return;
        }

        var am = Production.ReceiveResources(mine.mines);
        var position = mine.transform.position;
        SpawnResourceParticles(position, am, mine.type);
    }

    public void ShowMageTowerMenu()
    {
        scrollMenu.Show(false, true, false, true, null, null, HideMageTowerMenu);
        mageTowerToggle.value = true;
        RefreshMageTowerLabels();
    }

    public void HideMageTowerMenu()
    {
        DeselectCurrentBuilding();
    }

    /// <summary>
    /// Rebuilds both spell lists. The known list has one icon per spell, active with info and add
    /// handlers when the player may use that spell. The slot list shows at most 6 slots: slots from
    /// Player.spellSlots onward are locked and show the requirement value that slot needs, empty
    /// slots show a blank icon, and filled slots show their spell and clear on tap.
    /// </summary>
    private void RefreshMageTowerLabels()
    {
        scrollMenu.titleLabel.localize.key = "gui_magetower_title";
        scrollMenu.titleLabel.Localize();
        scrollMenu.AddTitleData(Production.mageTower.level);
		
        var spellList = Item.GetAll<CitySpellData>();
		
        kSpellIcons.RefreshList(spellList.Count);
        for (int i = 0; i < spellList.Count; i++)
        {
            var item = kSpellIcons.list[i].GetComponent<KnownSpellIcon>();
            if (Player.SpellIsAvailable(spellList[i]))
            {
                item.Set(i, true, spellList[i].activIcon, SpellInfo, AddSpell, player.HasThisSpell(spellList[i].ID), spellList[i].ID);
            }
            else
            {
                item.Set(i, false, spellList[i].noactivIcon, null, null, false, 0);
            }
        }

        RefreshAvailableSpellsLabel();
        var md = Item.GetAll<MageTowerData>()[0];
        aSpellIcons.RefreshList(Mathf.Min(md.numSlots.Count, 6));
        var numSlots = Player.spellSlots;

        for (int i = 0; i < aSpellIcons.list.Count; i++)
        {
            var item = aSpellIcons.list[i].GetComponent<AvailableSpellIcon>();

            if (i >= numSlots)
            {
                item.Set(i, false, null, null, 0);
                item.requirementLabel.localize.key = "gui_magetower_prereq";
                item.requirementLabel.Localize();
                // md.numSlots[i] is the value printed into the localized prerequisite text.
                item.requirementLabel.text = string.Format(item.requirementLabel.text, md.numSlots[i]);
            }
            else if (Production.mageTower.availableSpells[i] == 0)
            {
                item.Set(i, true, null, null, 0);
            }
            else
            {
                item.Set(i, true, spellList.Find(s => s.ID == Production.mageTower.availableSpells[i]).activIcon, ClearSpellSlot, Production.mageTower.availableSpells[i]);
            }
        }
    }

    private void RefreshAvailableSpellsLabel()
    {
        availableSpellsLabel.localize.key = "gui_magetower_available_spells";
        availableSpellsLabel.Localize();
        availableSpellsLabel.text = string.Format(availableSpellsLabel.text, Player.availableSpellsCount, Player.spellSlots);
        Production.UpdateMageTowerProgress();
    }

    /// <summary>
    /// Empties slot index: unmarks its spell in the known list, sets the slot to 0, plays the
    /// slot's disappear animation and updates the count label.
    /// </summary>
    private void ClearSpellSlot(int index)
    {
        var spellIndex = Item.GetAll<CitySpellData>().FindIndex(s => s.ID == Production.mageTower.availableSpells[index]);
        var kIcon = kSpellIcons.list[spellIndex].GetComponent<KnownSpellIcon>();
        kIcon.activeSprite.enabled = false;

        Production.mageTower.availableSpells[index] = 0;
        var aIcon = aSpellIcons.list[index].GetComponent<AvailableSpellIcon>();
        aIcon.animation.Play("SpellIconDisappear");
        RefreshAvailableSpellsLabel();
    }

    private void SpellInfo(int id)
    {
        GUIInfoWindow.instance.returnFunc = ShowMageTowerMenu;
        GUIInfoWindow.instance.Show(id);
    }

    /// <summary>
    /// Puts a spell into the first empty slot below Player.spellSlots. If the spell is already held
    /// or no slot is empty, a warning is shown and nothing changes. Example: slots {7, 0, 3} with 3
    /// usable slots places the spell in slot 1.
    /// </summary>
    private void AddSpell(int id)
    {
        if (player.HasThisSpell(id))
        {
            TextGUI.instance.ShowMessage("gui_warning_spellisavailable", TextGUI.Colors.Red);
            return;
        }

        var availableIndex = -1;

        for (int i = 0; i < Player.spellSlots; i++)
        {
            if (Production.mageTower.availableSpells[i] == 0)
            {
                availableIndex = i;
                break;
            }
        }

        if (availableIndex == -1)
        {
            TextGUI.instance.ShowMessage("gui_warning_noavailableslots", TextGUI.Colors.Red);
            return;
        }

        Production.mageTower.availableSpells[availableIndex] = id;
        aSpellIcons.list[availableIndex].GetComponent<AvailableSpellIcon>().PlayAppearAnimation();
        RefreshMageTowerLabels();
    }

    // castle menu
    public void ShowCastleMenu()
    {
        GUIInfoWindow.instance.Show(currentBuilding.pData, true, GUIInfoWindow.GUIInfoWindowMode.Castle);
    }

    // shop menu
    public void ShowShopMenu()
    {
        // Opening a window drops any construction and selection first; ShowBankMenu and the PvP
        // and rating routines begin with the same steps.
        if (currentConstruction)
        {
            CancelConstruction();
        }

        DeselectCurrentBuilding();
        HideSelectMenu();
        scrollMenu.Show(false, true, false, true, null, null, HideShopMenu);
        shopToggle.value = true;
        RefreshShopLabels();
        // The category buttons are hooked to refresh the cards and scroll back to the start. The
        // assignment replaces any handlers set earlier.
        BuildingCategory.onPress = RefreshShopLabels;
        BuildingCategory.onPress += ResetShopScrollView;
    }

    public void HideShopMenu()
    {
    }

    /// <summary>
    /// Sets the title from the active category, then builds one card per building data in that
    /// category, each of which buys by its index.
    /// </summary>
    public void RefreshShopLabels()
    {
        scrollMenu.titleLabel.localize.key = BuildingCategory.activeFilter.ToString();
        scrollMenu.titleLabel.Localize();

        RefreshFilteredBuildingList();

        buildingCards.RefreshList(filteredBuildingList.Count);

        if (filteredBuildingList.Count > 0)
        {
            for (int i = 0; i < filteredBuildingList.Count; i++)
            {
                var item = buildingCards.list[i] as BuildingCard;
                item.Set(i, BuyBuilding, filteredBuildingList[i]);
            }
        }
    }

    private void ResetShopScrollView()
    {
        buildingCards.scrollView.SetDragAmount(0, 0, false);
    }

    private void RefreshFilteredBuildingList()
    {
        var buildingList = Item.GetAll<CityBuildingData>();
        filteredBuildingList = new List<CityBuildingData>();

        foreach (var b in buildingList)
        {
            if (b.category == BuildingCategory.activeFilter)
            {
                filteredBuildingList.Add(b);
            }
        }
    }

    // building card click
    public void BuyBuilding(int index)
    {
        BuyBuilding(filteredBuildingList[index]);
    }

    /// <summary>
    /// Spawns an unsaved unit for bd as the construction ghost and places it; for ID 80 it first
    /// tries to extend the selected row, then falls back to the general search. It then selects the
    /// ghost, shows the construction menu and tints it by validity. The ghost's render order is
    /// raised by 200 until ConfirmConstructionApply lowers it again.
    /// </summary>
    public void BuyBuilding(CityBuildingData bd)
    {
        HideSelectMenu();
        scrollMenu.CloseButton();
        currentConstructionUnit = Static.instance.uManager.spawn(bd, 0, false, true);
        currentConstructionTransform = currentConstructionUnit.transform;
        currentConstruction = currentConstructionUnit as CityBuilding;

        if (currentConstruction.data.data.ID == 80)
        {
            if (!PlaceNewWall())
            {
                PlaceNewConstruction();
            }
        }
        else
        {
            PlaceNewConstruction();
        }

        SelectConstruction(currentConstruction);
        FloatingGUI.instance.ShowConstructionMenu(currentConstruction);
        HideShopMenu();
        GameCamera.ChangeBuildingColor(currentConstructionTransform.parent, OnBuildingDragProgress());
        GameCamera.ModifyOrder(currentConstructionTransform.parent, 200);
    }

    /// <summary>
    /// Works only when the selected building is also ID 80. It counts runs of ID.CityWall buildings
    /// in the four axis directions and tries the cell just past one end: if the +x run is strictly
    /// longest it tries past the -x run, if -x is longest past +x, if +z is longest past -z, and
    /// otherwise past +z. Example: 3 walls in +x and none in -x tries one cell in -x. Returns
    /// whether that spot passes the integrity check.
    /// </summary>
    private bool PlaceNewWall()
    {
        if (currentBuilding == null || currentBuilding.data.data.ID != 80)
        {
            return false;
        }

        var gg = AstarPath.active.astarData.gridGraph;
        ApplyTownUnitsToGrid();
        var lTop = RowDigSearch(new Vector3(1, 0, 0), (int)ID.CityWall, gg);
        var lBottom = RowDigSearch(new Vector3(-1, 0, 0), (int)ID.CityWall, gg);
        var lLeft = RowDigSearch(new Vector3(0, 0, 1), (int)ID.CityWall, gg);
        var lRight = RowDigSearch(new Vector3(0, 0, -1), (int)ID.CityWall, gg);

        if (lTop > lBottom && lTop > lLeft && lTop > lRight)
        {
            return TryPlaceNewConstruction(currentBuilding.transform.parent.position + new Vector3(-1, 0, 0) * (lBottom + 1));
        }

        if (lBottom > lTop && lBottom > lLeft && lBottom > lRight)
        {
            return TryPlaceNewConstruction(currentBuilding.transform.parent.position + new Vector3(1, 0, 0) * (lTop + 1));
        }

        if (lLeft > lTop && lLeft > lBottom && lLeft > lRight)
        {
            return TryPlaceNewConstruction(currentBuilding.transform.parent.position + new Vector3(0, 0, -1) * (lRight + 1));
        }

        return TryPlaceNewConstruction(currentBuilding.transform.parent.position + new Vector3(0, 0, 1) * (lLeft + 1));
    }

    /// <summary>
    /// Tries the integer position of prevConstructionPosition, then square rings around it up to 10
    /// cells out, in the same order as TryPlaceRows, stopping at the first spot that passes. If no
    /// spot passes, the ghost stays at the last position tried and is shown as invalid.
    /// </summary>
    private void PlaceNewConstruction()
    {
        int x, z;
        int xLeft, xRight;
        int zBottom, zTop;
        var currLevel = 0;
        var masterX = (int)prevConstructionPosition.x;

        xRight = masterX;
        xLeft = masterX;
        x = masterX;

        var masterZ = (int)prevConstructionPosition.z;

        zTop = masterZ;
        zBottom = masterZ;
        z = masterZ;

        if (TryPlaceNewConstruction(new Vector3(x, 0, z)))
        {
            return;
        }

        while (currLevel < 10)
        {
            xLeft -= 1;
            zBottom -= 1;
            xRight += 1;
            zTop += 1;
            currLevel += 1;

            z = zBottom;
            x = xLeft;

            while (x <= xRight)
            {
                if (TryPlaceNewConstruction(new Vector3(x, 0, z)))
                {
                    return;
                }

                x += 1;
            }

            z = zTop;
            x = xLeft;

            while (x <= xRight)
            {
                if (TryPlaceNewConstruction(new Vector3(x, 0, z)))
                {
                    return;
                }

                x += 1;
            }

            x = xLeft;
            z = zBottom;

            while (z <= zTop)
            {
                if (TryPlaceNewConstruction(new Vector3(x, 0, z)))
                {
                    return;
                }

                z += 1;
            }

            x = xRight;
            z = zBottom;

            while (z <= zTop)
            {
                if (TryPlaceNewConstruction(new Vector3(x, 0, z)))
                {
                    return;
                }

                z += 1;
            }
        }
    }

    private bool TryPlaceNewConstruction(Vector3 position)
    {
        currentConstructionTransform.parent.position = position;
        return TownIntegrityCheck();
    }

    /// <summary>
    /// Removes the ghost, its menu and the island highlight only while
    /// Production.onBuildingUpgradeStarted has no subscribers. The selected row is cleared in every
    /// case.
    /// </summary>
    public void CancelConstruction()
    {
        if (Production.onBuildingUpgradeStarted == null)
        {
            FloatingGUI.instance.HideConstructionMenu();

            if (currentConstructionTransform)
            {
                DestroyImmediate(currentConstructionTransform.parent.gameObject);
            }

            currentConstruction = null;

            if (islandHighlight)
            {
                islandHighlight.Hide();
                islandHighlight = null;
            }
        }

        currentBuildings.Clear();
    }

    /// <summary>
    /// Rechecks the placement, then hands the first price entry to the info window, which calls
    /// ConfirmConstructionApply or CancelConstruction.
    /// </summary>
    public void ConfirmConstruction()
    {
        if (!OnBuildingDragProgress())
        {
            TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
            return;
        }

        GUIInfoWindow.instance.SetToBuildingUpgrade(null, (currentConstructionUnit.data as CityBuildingData).price[0], ConfirmConstructionApply,
            CancelConstruction);
    }

    /// <summary>
    /// Turns the ghost into a real building: saves it, makes it the current building, restores its
    /// render order and color, and clears the construction state before rescanning the graph. The
    /// level is set to 0 and the upgrade is started, which builds it. For ID 80, another ghost is
    /// bought straight away while fewer than amountAvailable exist; it extends from this wall,
    /// because deselecting leaves currentBuilding set.
    /// </summary>
    private void ConfirmConstructionApply()
    {
        currentConstructionUnit.saveProfile();
        currentBuilding = currentConstructionUnit as CityBuilding;
        GameCamera.ModifyOrder(currentConstructionTransform.parent, -200);
        GameCamera.ChangeBuildingColor(currentConstructionTransform.parent, Color.white);
        FloatingGUI.instance.HideConstructionMenu();
        currentConstructionTransform = null;
        currentConstruction = null;
        currentBuildings.Clear();
        HideSelectMenu();
        AstarPath.active.Scan();
        currentConstructionUnit.level = 0;
        BuildingUpgrade();
        DeselectCurrentBuilding();

        if (currentBuilding.data.data.ID == 80)
        {
            var pbs = PItem.GetAll<PBuilding>().FindAll(b => (b.data as CityBuildingData).data.ID == 80);
			
            if (currentBuilding.data.amountAvailable <= pbs.Count)
            {
                return;
            }
			
            BuyBuilding(currentBuilding.data);
        }
    }

    /// <summary>
    /// Destroys the building's island immediately, drops it as the current building, hides the
    /// highlight and rescans the graph.
    /// </summary>
    public void CleanUp(CityBuilding cb)
    {
        if (cb == currentBuilding)
        {
            HideSelectMenu();
        }

        cb.transform.parent.gameObject.SetActive(false);
        currentBuilding = null;
        DestroyImmediate(cb.transform.parent.gameObject);

        if (islandHighlight)
        {
            islandHighlight.Hide();
            islandHighlight = null;
        }

        AstarPath.active.Scan();
    }

    /// <summary>
    /// Makes the ghost the current building and gives it the highlight and the camera focus.
    /// SelectBuilding(false) runs no interaction while a construction exists.
    /// </summary>
    public void SelectConstruction(CityBuilding cb)
    {
        DeselectCurrentBuilding();
        currentBuilding = cb;

        if (!islandHighlight)
        {
            islandHighlight = IslandHighlight.Spawn(currentConstructionTransform.parent);
        }

        SelectBuilding(false);
        Static.instance.MainCamera.Show(cb.centerPosition - Vector3.up * 4f * GameCamera.zoom);
    }

    // gems/bank menu

    public void ShowBankMenu()
    {
        if (currentConstruction)
        {
            CancelConstruction();
        }

        DeselectCurrentBuilding();
        HideSelectMenu();
        scrollMenu.Show(false, true, false, true, null, null, HideBankMenu);
        bankToggle.value = true;
        RefreshBankLabels();
    }

    public void HideBankMenu()
    {
    }

    /// <summary>
    /// Five gem cards are filled from the first five store purchases. Without an IABController the
    /// cards are left unfilled.
    /// </summary>
    public void RefreshBankLabels()
    {
        scrollMenu.titleLabel.localize.key = "gui_bank_title";
        scrollMenu.titleLabel.Localize();
        gemCards.RefreshList(5);

        if (IABController.instance == null)
        {
            return;
        }

        for (int i = 0; i < gemCards.list.Count; i++)
        {
            var purchase = IABController.instance.purchases[i];
            (gemCards.list[i] as GemCard).Set(i, BuyGems, purchase.price, purchase.getBonus(), purchase.rubyCount, purchase.sticker, 20 - i);
        }
    }

    public void BuyGems(int id)
    {
        print("BuyGems(" + IABController.instance.purchases[id] + ")");
        IABController.instance.purchases[id].purchase();
    }

    // pvp menu

    private void ShowPVP()
    {
        StartCoroutine(ShowPVPRoutine());
    }

    /// <summary>
    /// Waits for the version check and opens nothing if it fails. Otherwise it checks the enemy
    /// list, draws the map and rewards, and polls the reward every tick only while the bonus is not
    /// yet ready.
    /// </summary>
    private IEnumerator ShowPVPRoutine()
    {
        bool result = false;
        yield return StartCoroutine(DataTransfer.CheckVersion((value) => result = value));

        if (!result)
			yield break;
		
        if (currentConstruction)
        {
            CancelConstruction();
        }

        DeselectCurrentBuilding();
        HideSelectMenu();
        scrollMenu.Show(false, true, false, true, null, null, HidePVP);
        pvpToggle.value = true;

        Player.checkEnemyList();
        RefreshPVPLabels();
        RefreshPVPReward();

        if (!Player.pvpBonusReady)
        {
            Production.onTick -= RefreshPVPReward;
            Production.onTick += RefreshPVPReward;
        }
    }

    private void HidePVP()
    {
        Production.onTick -= RefreshPVPReward;
    }

    /// <summary>
    /// Island icon i stands for enemy slot i. Missing slots are shown as projects, an enemy with
    /// elo 0 or more is active, the slot returned by getMapTD with negative elo is locked with its
    /// own sprite, and any other negative elo is complete.
    /// </summary>
    public void RefreshPVPLabels()
    {
        scrollMenu.titleLabel.localize.key = "gui_pvpwindow_title";
        scrollMenu.titleLabel.Localize();

        if (pvpMap != null)
        {
            pvpMap = Instantiate(pvpMap) as Transform;
            pvpMap.parent = pvpMapNode;
            pvpMap.localPosition = Vector3.zero;
            pvpMap.localScale = Vector3.one;
            NGUITools.SetActive(pvpMap.gameObject, true);
            pvpMap = null;
        }

        print("RefreshPVPLabels()");
        var icons = pvpMapNode.GetComponentsInChildren<IslandIcon>(true);

        if (PPlayer.pvpEnemies == null)
        {
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].SetIsland(IslandIcon.IconState.project, 0, null, null);
            }
        }
        else
        {
            var td = Player.getMapTD();

            for (int i = 0; i < icons.Length; i++)
            {
                if (i >= PPlayer.pvpEnemies.Length || PPlayer.pvpEnemies[i] == null)
                {
                    icons[i].SetIsland(IslandIcon.IconState.project, 0, null, null);
                }
                else if (PPlayer.pvpEnemies[i].elo >= 0)
                {
                    icons[i].SetIsland(IslandIcon.IconState.active, 0, null, PPlayer.pvpEnemies[i]);
                }
                else if (i == td)
                {
                    icons[i].SetIsland(IslandIcon.IconState.locked, 0, resourceSprite[6], PPlayer.pvpEnemies[i]);
                }
                else
                {
                    icons[i].SetIsland(IslandIcon.IconState.complete, 0, null, null);
                }
            }
        }
    }

    /// <summary>
    /// Shows the land bonus in the reward slots; entries past the last slot are counted but not
    /// drawn. An empty bonus shows the off state and stops polling. A ready bonus enables the
    /// collect button and stops polling. Otherwise the button is greyed out and shows the time left
    /// until the unlock stamp, for example 3725 s as 1 and 2 in hour-minute form and 125 s as 2 and
    /// 5 in minute-second form.
    /// </summary>
    private void RefreshPVPReward()
    {
        var reward = Player.countPVPBonus();

        if (reward.Count == 0)
        {
            NGUITools.SetActive(pvpRewardOn, false);
            NGUITools.SetActive(pvpRewardOff, true);
            Production.onTick -= RefreshPVPReward;
        }
        else
        {
            NGUITools.SetActive(pvpRewardOff, false);
            NGUITools.SetActive(pvpRewardOn, true);
            var i = 0;

            foreach (var pair in reward)
            {
                if (i < pvpRewardIcons.Length)
                {
                    NGUITools.SetActive(pvpRewardIcons[i].cachedTransform.parent.gameObject, true);
                    pvpRewardIcons[i].sprite2D = resourceSprite[(int)pair.Key - 1];
                    pvpRewardLabels[i].text = pair.Value.ToString();
                }

                i++;
            }

            for (; i < pvpRewardIcons.Length; i++)
            {
                NGUITools.SetActive(pvpRewardIcons[i].cachedTransform.parent.gameObject, false);
            }

            pvpRewardGrid.Reposition();

            if (Player.pvpBonusReady)
            {
                ToggleSpriteState(pvpRewardCollectButton, true, Color.white);
                pvpRewardCollectButton.collider2D.enabled = true;
                pvpRewardCollectLabel.Localize();
                Production.onTick -= RefreshPVPReward;
            }
            else
            {
                ToggleSpriteState(pvpRewardCollectButton, false, Color.gray);
                pvpRewardCollectButton.collider2D.enabled = false;
                var diff = (int)(PPlayer.scenariosUnlock[Player.landBonusStamp] - Production.currentTimestamp);
                string res;

                if (diff >= 3600)
                {
                    res = string.Format(Localization.Get("timeformat_hm"), (diff / 3600).ToString(), ((diff % 3600) / 60).ToString());
                }
                else
                {
                    res = string.Format(Localization.Get("timeformat_ms"), (diff / 60).ToString(), (diff % 60).ToString());
                }

                pvpRewardCollectLabel.text = res;
            }
        }
    }

    public void collectPVPReward()
    {
        Player.collectPVPBonus();

        if (inPVPMenu)
        {
            RefreshPVPReward();
        }
    }

    private void RefreshPVPIsland(PvpInfo info, int slot)
    {
        PPlayer.pvpEnemies[slot] = info;
        var icons = pvpMapNode.GetComponentsInChildren<IslandIcon>(true);
        icons[slot].SetIsland(IslandIcon.IconState.active, 0, null, PPlayer.pvpEnemies[slot]);
    }

    /// <summary>
    /// Enemies with negative elo cannot be attacked. Otherwise the enemy id and info are handed to
    /// the PvP scene load.
    /// </summary>
    public void PVPAttack(PvpInfo pvpInfo)
    {
        if (pvpInfo.elo < 0)
        {
            return;
        }

        Static.instance.enemy = pvpInfo.udid;
        var sceneParam = new SceneParam();
        sceneParam.sceneName = "PvPScene";
        sceneParam.pvpEnemy = pvpInfo;

        Static.instance.LoadScene(sceneParam);
    }

    // rating menu

    public void ShowRating()
    {
        StartCoroutine(ShowRatingRoutine());
    }

    /// <summary>
    /// After the version check, opens the rating window with the page handlers. Online, it requests
    /// the total count and loads the PvP fold from place 1; offline, it only shows the connection
    /// message. connectionLabel is fetched from loadingLabel on each call.
    /// </summary>
    private IEnumerator ShowRatingRoutine()
    {
        bool result = false;
        yield return StartCoroutine(DataTransfer.CheckVersion((value) => result = value));
		
        if (!result)
			yield break;
		
        if (currentConstruction)
        {
            CancelConstruction();
        }

        DeselectCurrentBuilding();
        HideSelectMenu();
        connectionLabel = loadingLabel.GetComponent<UILabel>();

        if (Player.NetworkIsAvailable())
        {
            scrollMenu.Show(false, true, false, true, RatingPrevPage, RatingNextPage, HideRating);
            ratingToggle.value = true;
            scrollMenu.titleLabel.localize.key = "gui_rating_title";
            scrollMenu.titleLabel.Localize();
            // Placeholder total until ReceiveRatingCount arrives; it keeps the next-page button
            // off.
            ratingCount = 1;
            DataTransfer.OnReciveRatingCount = ReceiveRatingCount;
            StartCoroutine(DataTransfer.GetRatingCount());
            ratingAlphaTweener.onApplyValue = ApplyRatingPanelAlpha;
            ratingAlphaTweener.ResetToBeginning();
            RatingShowPVPFold();

            connectionLabel.localize.key = "gui_rating_loading";
            connectionLabel.Localize();
        }
        else
        {
            scrollMenu.Show(false, true, false, true, RatingPrevPage, RatingNextPage, HideRating);
            ratingToggle.value = true;
            scrollMenu.titleLabel.localize.key = "gui_rating_title";
            scrollMenu.titleLabel.Localize();
            ratingAlphaTweener.onApplyValue = ApplyRatingPanelAlpha;
            ratingAlphaTweener.ResetToBeginning();
            loadingLabel.gameObject.SetActive(true);

            connectionLabel.localize.key = "gui_rating_connection";
            connectionLabel.Localize();
        }
    }

    private void ReceiveRatingCount(int ratingCount)
    {
        print(ratingCount);
        this.ratingCount = ratingCount;
        RatingAdjustButtons();
    }

    private void HideRating()
    {
    }

    /// <summary>
    /// Moves one page back, never below place 1: min 51 becomes 1, and min 1 stays 1.
    /// </summary>
    private void RatingPrevPage()
    {
        ratingAlphaTweener.PlayReverse();
        loadingLabel.gameObject.SetActive(true);
        DataTransfer.OnReciveRatingTab = ReceiveRatingTab;
        ratingRangeMin = (int)Mathf.Clamp(ratingRangeMin - ratingRange, 1, float.PositiveInfinity);
        ratingRangeMax = ratingRangeMin + ratingRange;
        RatingAdjustButtons();
        StartCoroutine(DataTransfer.GetRatingTable(ratingRangeMin, ratingRangeMax, ratingPvpMode));
        ratingScroll.ResetPosition();
    }

    /// <summary>
    /// Moves one page forward: min 1 becomes 51, with max 101.
    /// </summary>
    private void RatingNextPage()
    {
        ratingAlphaTweener.PlayReverse();
        loadingLabel.gameObject.SetActive(true);
        DataTransfer.OnReciveRatingTab = ReceiveRatingTab;
        ratingRangeMin = (int)Mathf.Clamp(ratingRangeMin + ratingRange, 1, float.PositiveInfinity);
        ratingRangeMax = ratingRangeMin + ratingRange;
        RatingAdjustButtons();
        StartCoroutine(DataTransfer.GetRatingTable(ratingRangeMin, ratingRangeMax, ratingPvpMode));
        ratingScroll.ResetPosition();
    }

    /// <summary>
    /// The previous button is offered on every page after the first, and the next button while the
    /// total exceeds the page's max.
    /// </summary>
    private void RatingAdjustButtons()
    {
        ScrollMenu.instance.ShowPrevNext(ratingRangeMin > 1, ratingCount > ratingRangeMax);
    }

    /// <summary>
    /// Ignored while the panel fade is still running. Otherwise it swaps the fold highlights, fades
    /// the list out and reloads from place 1.
    /// </summary>
    public void RatingShowPVPFold()
    {
        if (!ratingAlphaTweener.done)
        {
            return;
        }

        NGUITools.SetActive(pvpFoldHighlight, true);
        NGUITools.SetActive(pvpFoldButton, false);

        NGUITools.SetActive(defenseFoldHighlight, false);
        NGUITools.SetActive(defenseFoldButton, true);

        ratingPvpMode = true;
        ratingAlphaTweener.PlayReverse();
        loadingLabel.gameObject.SetActive(true);
        RatingTop();
    }

    /// <summary>
    /// Mirror of RatingShowPVPFold for the defense table.
    /// </summary>
    public void RatingShowDefenseFold()
    {
        if (!ratingAlphaTweener.done)
        {
            return;
        }

        NGUITools.SetActive(pvpFoldHighlight, false);
        NGUITools.SetActive(pvpFoldButton, true);

        NGUITools.SetActive(defenseFoldHighlight, true);
        NGUITools.SetActive(defenseFoldButton, false);

        ratingPvpMode = false;
        ratingAlphaTweener.PlayReverse();
        loadingLabel.gameObject.SetActive(true);
        RatingTop();
    }

    public void RatingTop()
    {
        DataTransfer.OnReciveRatingTab = ReceiveRatingTab;
        ratingRangeMin = 1;
        ratingRangeMax = ratingRangeMin + ratingRange;
        RatingAdjustButtons();
        StartCoroutine(DataTransfer.GetRatingTable(ratingRangeMin, ratingRangeMax, ratingPvpMode));
        ratingScroll.ResetPosition();
    }

    /// <summary>
    /// Responses that arrive after the rating menu has closed are dropped. Row i shows place min +
    /// i and is marked when its udid equals this device's id.
    /// </summary>
    private void ReceiveRatingTab(PvpInfo[] info)
    {
        if (!inRatingMenu)
        {
            return;
        }

        ratingAlphaTweener.PlayForward();
        loadingLabel.gameObject.SetActive(false);
        ratingList.RefreshList(info.Length);
        ratingScroll.UpdatePosition();

        for (int i = 0; i < info.Length; i++)
        {
            (ratingList.list[i] as RatingGuiItem).Set(i, ratingRangeMin + i, info[i].name, info[i].udid, info[i].avatar, info[i].elo, ratingPvpMode ? resourceSprite[7] : resourceSprite[6], info[i].udid == Static.GetUniqueID(), RatingExplore);
        }
    }

    public void RatingShowMe()
    {
        StartCoroutine(DataTransfer.GetRatingPos(ratingPvpMode, RatingShowMeReceived));
    }

    public void RatingShowMeReceived(int myPlace)
    {
        float ds, dc;

        // This branch needs the place strictly between min and max. Example: page 1 to 51, 30
        // places in total, place 10 gives a span of min(51, 30) - 1 = 29, an offset of 9, and a
        // scroll fraction of 9/29 = 0.31.
        if (ratingRangeMin < myPlace && ratingRangeMax > myPlace)
        {
            ds = Mathf.Min(ratingRangeMax, ratingCount) - ratingRangeMin;
            dc = myPlace - ratingRangeMin;
            ratingScroll.SetDragAmount(0, dc / ds, false);
        }
        else
        {
            // Jumps to the 50-place page holding the player. Integer division floors before
            // CeilToInt. Example: place 137 gives 136/50 = 2, so the range is 101..151 and the
            // target fraction is 36/50 = 0.72.
            ratingRangeMin = ratingRange * Mathf.CeilToInt((myPlace - 1) / ratingRange) + 1;
            ratingRangeMax = ratingRangeMin + ratingRange;
            ds = Mathf.Min(ratingRangeMax, ratingCount) - ratingRangeMin;
            dc = myPlace - ratingRangeMin;
            RatingAdjustButtons();
            StartCoroutine(DataTransfer.GetRatingTable(ratingRangeMin, ratingRangeMax, ratingPvpMode));
            StartCoroutine(ShowMeRoutine(ds, dc, myPlace));
            ratingList.RefreshList((int)ds);
        }
    }

    /// <summary>
    /// Waits one frame, recomputes the span from the current fields and scrolls; the arguments
    /// passed in are overwritten.
    /// </summary>
    private IEnumerator ShowMeRoutine(float dragAmountScope, float dragAmountCurrent, int myPlace)
    {
        yield return null;
        dragAmountScope = Mathf.Min(ratingRangeMax, ratingCount) - ratingRangeMin;
        dragAmountCurrent = myPlace - ratingRangeMin;
        ratingScroll.SetDragAmount(0, dragAmountCurrent / dragAmountScope, false);
    }

    private void ApplyRatingPanelAlpha(float value)
    {
        ratingPanel.alpha = value;
    }

    private void RatingExplore(string playerName)
    {
        print("Explore " + playerName);
        Static.instance.enemy = playerName;
        var sceneParam = new SceneParam();
        sceneParam.sceneName = "PvPScene";
        sceneParam.explore = true;

        Static.instance.LoadScene(sceneParam);
    }

    /// <summary>
    /// Opens the hero window only for a hero camp whose data has a unit.
    /// </summary>
    public void ShowHeroInfo()
    {
        var hc = currentBuilding as HeroCamp;

        if (hc && hc.pData.unit != null)
        {
            GUIHeroWindow.instance.Show(hc.pData.hero);
        }
    }

    public void ShowArtshop()
    {
        GUIArtshopWindow.instance.Show();
    }

    /// <summary>
    /// Flips the loot panel, moving the background snap to the end of its parent when open and to
    /// the start when closed, then reapplies bar visibility.
    /// </summary>
    public void ToggleResources()
    {
        resourceToggle = !resourceToggle;

        if (resourceToggle)
        {
            combatResourcesBackgroundSnap.transform.SetAsLastSibling();
        }
        else
        {
            combatResourcesBackgroundSnap.transform.SetAsFirstSibling();
        }

        UpdateLoot();
        trophiesGrid.Reposition();
        resourceToggleSprite.sprite2D = resourceToggle ? toggleButtonClose : toggleButtonOpen;
    }

    /// <summary>
    /// Shows or hides every task item that is not a main goal; the goal headers always stay
    /// visible.
    /// </summary>
    public void ToggleTasks()
    {
        taskToggle = !taskToggle;

        for (int i = 0; i < combatTasksItem.intendedAmount; i++)
        {
            if (!(combatTasksItem[i] as CombatTaskGUIItem).main)
            {
                combatTasksItem[i].gameObject.SetActive(taskToggle);
            }
        }

        combatTasksItem.grid.Reposition();
        taskToggleSprite.sprite2D = taskToggle ? toggleButtonClose : toggleButtonOpen;
    }

    /// <summary>
    /// Each flag is set to false and then flipped by its toggle method, so both panels end up open
    /// and are rebuilt.
    /// </summary>
    public void TogglesReset()
    {
        resourceToggle = false;
        ToggleResources();

        taskToggle = false;
        ToggleTasks();
    }

    // combat final
    public void ShowCombatFinalMenu(bool victory)
    {
        // The timer coroutine can be stopped by name because StartCombatConfirm starts it by name.
        StopCoroutine("CombatTimeUpdateCoroutine");
        HideDialogMenu();
        NGUITools.SetActive(timerLabel.cachedGameObject, false);
        combatEndButtonTweener.PlayReverse();
        combatButtonPanelTweener.PlayReverse();
        tasksAnimationTweener.PlayReverse();

        // The fold animation plays only when the result screen was not already open.
        var foldState = !combatFinalToggle.value;
        combatFinalToggle.value = true;
        combatBottomPanelTweener.PlayReverse();
        NGUITools.SetActive(combatFinalVictoryFold, victory);
        NGUITools.SetActive(combatFinalDefeatedFold, !victory);
        RefreshCombatFinalLabels();

        if (foldState)
        {
            NGUITools.SetActive(combatFinalDefeatedFold.transform.parent.gameObject, true);
            combatFinalDefeatedFold.transform.parent.animation.Play();
        }
    }

    public void HideCombatFinalMenu()
    {
        combatFinalToggle.value = false;
    }

    /// <summary>
    /// Lists the loot, showing the no-trophies label when the first loot slot ended up inactive. It
    /// then shows one casualty icon per victim type with its count; victim ids without unit data
    /// get no icon.
    /// </summary>
    private void RefreshCombatFinalLabels()
    {
        var uManager = Static.instance.uManager as BattleUManager;

        var trophiesAmount = Production.ResourceDictionaryToArray(uManager.resourcesLoot);
        BuildResourceList(trophiesAmount, trophiesIcons, trophiesLabels, trophiesResourcesGrid);
        NGUITools.SetActive(noTrophiesLabel.cachedGameObject, !trophiesIcons[0].cachedGameObject.activeInHierarchy);

        var victims = uManager.victims;

        combatFinalNoCasualtiesLabel.enabled = victims.Count <= 0;
        cUnitIcons.RefreshList(victims.Count);
        var i = 0;

        foreach (var pair in victims)
        {
            var cud = Item.GetAll<CityUnitData>().Find(s => s.ID == pair.Key);

            if (cud != null)
            {
                (cUnitIcons.list[i] as UnitIcon).SetUnitIcon(i, pair.Value, cud.activIcon, null, null, null, false, true);
                i++;
            }
        }
    }

    // popup accept of battle final open
    public void CombatFinalContinue()
    {
        if (onBattleFinalConfirm != null)
        {
            onBattleFinalConfirm();
        }
    }

    /// <summary>
    /// Used when a dialog opens: pauses the battle only if the combat menu is up, and hides the
    /// timer and the end button.
    /// </summary>
    private void PauseCombatMenu()
    {
        if (!combatMenuToggle.value)
        {
            return;
        }

        var sManager = Static.instance.sManager as BattleSManager;

        if (sManager)
        {
            sManager.PauseCombat();
        }

        NGUITools.SetActive(timerLabel.cachedGameObject, false);
        combatEndButtonTweener.PlayReverse();
    }

    /// <summary>
    /// Undoes PauseCombatMenu when a dialog closes, unless the result screen is showing.
    /// </summary>
    private void ResumeCombatMenu()
    {
        if (combatFinalToggle.value || !combatMenuToggle.value)
        {
            return;
        }

        var sManager = Static.instance.sManager as BattleSManager;

        if (sManager)
        {
            sManager.ResumeCombat();
        }

        NGUITools.SetActive(timerLabel.cachedGameObject, true);
        combatEndButtonTweener.PlayForward();
    }

    /// <summary>
    /// Swaps the two widgets' local positions when left lies to the right of right, so after the
    /// call left's x is never greater than right's.
    /// </summary>
    public static void SwitchSides(Transform left, Transform right)
    {
        if (left.localPosition.x <= right.localPosition.x)
        {
            return;
        }

        var position = right.localPosition;
        right.localPosition = left.localPosition;
        left.localPosition = position;
    }

    // combat menu
    public void ShowCombatMenu(bool defense = false, bool explore = false, int price = 0)
    {
        // Prepares the pre-battle view. The attack button's text depends on whether this is an
        // attack, the first defense wave or a later wave. Explore mode hides the attack button and
        // moves cancel to the other side as go home. A nonzero price is appended on a new line
        // after the icon tag. The city bars are hidden and the loot bars zeroed.
        this.defense = defense;
        pendingAttackPrice = price;
        TogglesReset();

        HideCombatTasks();
        tasksAnimationTweener.PlayForward();

        if (!defense)
        {
            attackLabel.localize.key = "gui_combat_start";
            combatIcons.gameObject.SetActive(true);
        }
        else if ((Static.instance.uManager as DefenseUManager).generator.initialWave)
        {
            combatIcons.gameObject.SetActive(false);
            attackLabel.localize.key = "gui_def_start";
        }
        else
        {
            combatIcons.gameObject.SetActive(false);
            attackLabel.localize.key = "gui_def_continue";
        }

        NGUITools.SetActive(attackLabel.cachedTransform.parent.gameObject, !explore);

        if (explore)
        {
            SwitchSides(attackLabel.cachedTransform.parent, cancelLabel.cachedTransform.parent);
            cancelLabel.localize.key = "gui_explore_gohome";
        }
        else
        {
            SwitchSides(cancelLabel.cachedTransform.parent, attackLabel.cachedTransform.parent);
            cancelLabel.localize.key = "gui_combat_cancel";
        }

        attackLabel.Localize();
        cancelLabel.Localize();

        if (price != 0)
        {
            attackLabel.text = string.Format("{0}\n{1}{2}", attackLabel.text, resourcesIcons[ResourceType.Gold], price);
        }

        ShowResourceBars(false);
        NGUITools.SetActive(timerLabel.cachedGameObject, false);
        combatMenuToggle.value = true;
        combatBottomPanelTweener.ResetToBeginning();
        combatButtonPanelTweener.ResetToBeginning();
        combatButtonPanelTweener.PlayForward();
        combatEndButtonTweener.PlayReverse();
        tDefRateGO.SetActive(defense);

        for (int i = 0; i < combatResourceBars.Length; i++)
        {
            combatResourceBars[i].InstantSet(0);
            combatResourceBars[i].transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Builds the in-battle buttons: one per barrack (none in defense), one per available hero, and
    /// one per spell slot rounded up to an even count, so 3 slots give 4 icons.
    /// </summary>
    public void ShowAttackButtons()
    {
        if (taskToggle)
        {
            ToggleTasks();
        }

        var amountBarracks = defense ? 0 : Production.barracks.Count;
        var amountSpells = Player.spellSlots;

        if (amountSpells % 2 == 1)
        {
            amountSpells++;
        }
		
        var amountStudiedSpells = Player.availableSpellsCount;
        var amountHeroes = defense ? 0 : player.availableHeroesCount;

        combatIcons.RefreshList(amountBarracks);
        heroIcons.RefreshList(amountHeroes);
        spellIcons.RefreshList(amountSpells);

        combatBottomPanelTweener.PlayForward();
		
        UpdateLoot();
		
        for (int i = 0; i < amountBarracks; i++)
        {
            (combatIcons[i] as CombatIconBarrack).SetCombatButton(i, barracksButtons[i], SpawnType.Barracks, 0);
			
            // A barrack with no units left is marked done at once and counted as spawned.
            if (!Production.barracks[i].units.Exists(stack => stack.amount > 0))
            {
                (combatIcons[i] as CombatIconBarrack).Done();
                player.spawnedBarracks++;
            }
        }

        barrackPositionTweener.PlayReverse();
        UpdateBarracks();

        var am = (Static.instance.uManager as BattleUManager).mana;
        manaLabel.Localize();
        manaLabel.text = string.Format(manaLabel.text, am);
        (Static.instance.uManager as BattleUManager).onManaChanged = UpdateMana;
        var iconIndex = 0;

        if (Production.mageTower != null)
        {
            // The unlocked slot count is numSlots at the tower level minus one, clamped to the
            // table, so levels 0 and 1 both read entry 0.
            var unlockedSlots = (Production.mageTower.data as MageTowerData).numSlots[Mathf.Clamp(Production.mageTower.level - 1, 0, (Production.mageTower.data as MageTowerData).numSlots.Count - 1)];

            for (int i = 0; i < amountSpells; i++)
            {
                var isLockedSpell = unlockedSlots <= i;
                var isNoAvailableSpell = !isLockedSpell && !(Production.mageTower.availableSpells[i] > 0);
                if (!isLockedSpell && !isNoAvailableSpell)
                {
                    var csd = Item.GetAll<CitySpellData>().Find(s => s.ID == Production.mageTower.availableSpells[i]);
                    // Each cast from a slot raises its cost: manaReq 10 and delta 5 after two
                    // casts gives 20. The cost label turns red while the current mana is below it.
                    var manaCost = csd.spell.manaReq + (Static.instance.uManager as BattleUManager).spellSpawnCount[i] * csd.spell.delta;
                    var castType = csd.ID == 24 ? SpawnType.Bridge : SpawnType.Magic;								// Darkfog processing
                    (spellIcons[iconIndex] as CombatIcon).SetCombatButton(Production.mageTower.availableSpells[i], csd.activIcon, castType, manaCost);
                    (spellIcons[iconIndex] as CombatIcon).SetLabelColor(am >= manaCost ? Color.white : Color.red);
                }
                else
                {
                    (spellIcons[iconIndex] as CombatIcon).SetCombatButton(isNoAvailableSpell, isLockedSpell);
                }

                iconIndex++;
            }
        }

        if (amountSpells == 0)
        {
            NGUITools.SetActive(spellIcons.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(spellIcons.gameObject, true);
            manaScaleTweener.PlayReverse();
            manaIconScaleTweener.PlayReverse();
        }

        // Hero icon i belongs to hero camp i. A camp that is still respawning shows its time and
        // is marked done.
        var heroCamps = PItem.GetAll<PHeroCamp>();
		
        for (int i = 0; i < heroCamps.Count; i++)
        {
            var ud = Item.GetAll<CityUnitData>().Find(u => u.ID == heroCamps[i].hero.id);
			UnityEngine.Debug.Log(Production.GetHeroRespawnTime(heroCamps[i]));
            float time = Production.GetHeroRespawnTime(heroCamps[i]);
            if (ud != null)
            {
                (heroIcons[i] as CombatIconHero).SetCombatButton(i, ud.activIcon, SpawnType.Hero, (int)time, heroCamps[i].hero);
                if (time > 0)
                {
                    (heroIcons[i] as CombatIconHero).Done();
                }
            }
        }

        HideExploreMenu();
        StartCoroutine(RepositionSpellIconsRoutine());
    }

    /// <summary>
    /// Repositions the spell grid twice, at the end of this frame and again on the next frame.
    /// </summary>
    private IEnumerator RepositionSpellIconsRoutine()
    {
        yield return new WaitForEndOfFrame();
        spellIcons.grid.Reposition();
        yield return null;
        spellIcons.grid.Reposition();
    }

    /// <summary>
    /// Handler for BattleUManager.onManaChanged. It redraws the mana label and the spell buttons
    /// with the same slot rules as ShowAttackButtons, marking costs above the new amount in red.
    /// </summary>
    public void UpdateMana(int amount)
    {
        if (Production.mageTower == null)
        {
            return;
        }

        manaLabel.Localize();
        manaLabel.text = string.Format(manaLabel.text, amount);
        var iconIndex = 0;
        var amountSpells = Player.spellSlots;

        if (amountSpells % 2 == 1)
        {
            amountSpells++;
        }

        var unlockedSlots = (Production.mageTower.data as MageTowerData).numSlots[Mathf.Clamp(Production.mageTower.level - 1, 0, (Production.mageTower.data as MageTowerData).numSlots.Count - 1)];

        for (int i = 0; i < amountSpells; i++)
        {
            var isLockedSpell = unlockedSlots <= i;
            var isNoAvailableSpell = !isLockedSpell && !(Production.mageTower.availableSpells[i] > 0);
            if (!isLockedSpell && !isNoAvailableSpell)
            {
                var csd = Item.GetAll<CitySpellData>().Find(s => s.ID == Production.mageTower.availableSpells[i]);
                var manaCost = csd.spell.manaReq + (Static.instance.uManager as BattleUManager).spellSpawnCount[i] * csd.spell.delta;
                var castType = csd.ID == 24 ? SpawnType.Bridge : SpawnType.Magic;							 
                (spellIcons[iconIndex] as CombatIcon).SetCombatButton(Production.mageTower.availableSpells[i], csd.activIcon, castType, manaCost);
                (spellIcons[iconIndex] as CombatIcon).SetLabelColor(amount >= manaCost ? Color.white : Color.red);
            }
            else
            {
                (spellIcons[iconIndex] as CombatIcon).SetCombatButton(isNoAvailableSpell, isLockedSpell);
            }

            iconIndex++;
        }
    }

    /// <summary>
    /// Shows a loot bar only when its resource is nonzero and the loot panel is open, and animates
    /// it only when its value changes. The whole trophies block fades in or out depending on
    /// whether any loot exists. Bar i maps to resource type i + 1.
    /// </summary>
    public void UpdateLoot()
    {
        var uManager = Static.instance.uManager as BattleUManager;

        if (!uManager)
        {
            return;
        }

        var noTrophies = true;

        for (int i = 0; i < combatResourceBars.Length; i++)
        {
            var ta = uManager.resourcesLoot[(ResourceType)(i + 1)];
            combatResourceBars[i].gameObject.SetActive(ta != 0 && resourceToggle);

            if (ta != 0)
            {
                noTrophies = false;
            }

            if (combatResourceBars[i].value != ta)
            {
                combatResourceBars[i].NewValue(ta);
            }
        }

        if (noTrophies)
        {
            trophiesAlphaTweener.PlayReverse();
        }
        else
        {
            trophiesAlphaTweener.PlayForward();
        }

        trophiesGrid.Reposition();
    }

    /// <summary>
    /// Counts the barracks whose icon is not done; for example, 3 barracks with 1 done shows 2 of
    /// 3. At zero, the barrack panel slides away.
    /// </summary>
    public void UpdateBarracks()
    {
        barracksLabel.localize.key = "gui_combat_barracks";
        barracksLabel.localize.Localize();
        var am = Production.barracks.Count;
        var r = am;

        for (int i = 0; i < am; i++)
        {
            if ((combatIcons[i] as CombatIconBarrack).done)
            {
                r--;
            }
        }

        barracksLabel.text = string.Format(barracksLabel.text, r, am);

        if (r == 0)
        {
            barrackPositionTweener.PlayForward();
        }
    }

    /// <summary>
    /// Only for a defense battle: shows the wave numbers and the next loot icon, then the win rate
    /// plus its delta, the next loot amount, and the loss rate as a negative.
    /// </summary>
    public void UpdateDefRate()
    {
        var uManager = Static.instance.uManager as DefenseUManager;

        if (!uManager)
        {
            tDefRateGO.SetActive(false);
            return;
        }

        tDefRateGO.SetActive(true);
        tDefWaveLabel.Localize();
		UnityEngine.Debug.Log(tDefWaveLabel.text);
        var waves = uManager.generator.getWaves;
        tDefWaveLabel.text = string.Format(tDefWaveLabel.text, waves[0], waves[1]);
        tDefLootIcon.sprite2D = resourceSprite[((int)uManager.generator.nextRes - 1)];
        tDefLootLabels[0].text = (uManager.generator.winRate + uManager.generator.winRateDelta).ToString();
        tDefLootLabels[1].text = uManager.generator.nextLoot.ToString();
        tDefLootLabels[2].text = "-" + uManager.generator.looseRate;
    }

    /// <summary>
    /// Restarts the pump so that rapid taps never run two pumps at once, then shows the warning.
    /// </summary>
    public void NoManaMessage()
    {
        StopCoroutine("NoManaPumpRoutine");
        StartCoroutine("NoManaPumpRoutine");
        TextGUI.instance.ShowMessage("gui_warning_nomana", TextGUI.Colors.Red);
    }

    private void GainMana()
    {
        StopCoroutine("GainManaPumpRoutine");
        StartCoroutine("GainManaPumpRoutine");
    }

    /// <summary>
    /// Plays the scale up until its y reaches the target, then plays it back.
    /// </summary>
    private IEnumerator NoManaPumpRoutine()
    {
        manaScaleTweener.PlayForward();
        while (manaScaleTweener.value.y < manaScaleTweener.to.y)
        {
            yield return null;
        }

        manaScaleTweener.PlayReverse();
    }

    private IEnumerator GainManaPumpRoutine()
    {
        manaIconScaleTweener.PlayForward();
        while (manaIconScaleTweener.value.y < manaIconScaleTweener.to.y)
        {
            yield return null;
        }

        manaIconScaleTweener.PlayReverse();
    }

    public void HideCombatMenu()
    {
        combatMenuToggle.value = false;
        combatButtonPanelTweener.PlayReverse();
    }

    //button spell cast click
    public void Cast(SpawnType type, int id)
    {
        if (onCombatCast != null)
        {
            onCombatCast(type, id);
        }
    }

    // popup accept click
    public void StartCombat()
    {
        // Charges the pending attack price, placed in the fourth slot of the price array;
        // StartCombatConfirm runs on success.
        Production.instance.Pay(new[] { 0, 0, 0, pendingAttackPrice, 0 }, StartCombatConfirm, StartCombatCancel);
    }

    public void StartCombatCancel()
    {
    }

    /// <summary>
    /// Swaps the pre-battle buttons for the battle ones. The countdown runs only after the combat
    /// tutorial; during the tutorial the top panel is hidden instead.
    /// </summary>
    public void StartCombatConfirm()
    {
        combatButtonPanelTweener.PlayReverse();
        combatEndButtonTweener.PlayForward();
        ShowAttackButtons();

        if (onAttackConfirm != null)
        {
            onAttackConfirm();
        }

        if (Player.combatTutorialComplete)
        {
            StartCoroutine("CombatTimeUpdateCoroutine");
        }
        else
        {
            combatTopPannelGO.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the timer warnings, then rewrites the countdown every frame until the coroutine is
    /// stopped by name. From 15 seconds left, the scale and color warnings play forward.
    /// </summary>
    private IEnumerator CombatTimeUpdateCoroutine()
    {
        combatTopPannelGO.SetActive(true);
        timerScaleTweener.PlayForward();
        timerColorTweener.PlayForward();
        timerScaleTweener.ResetToBeginning();
        timerColorTweener.ResetToBeginning();
        timerScaleTweener.PlayReverse();
        timerColorTweener.PlayReverse();
        NGUITools.SetActive(timerLabel.cachedGameObject, true);

        while (true)
        {
            var timeLeft = Mathf.Max(BattleSManager.combatTimeLeft, 0);

            if (timeLeft <= 15)
            {
                timerScaleTweener.PlayForward();
                timerColorTweener.PlayForward();
            }

            timerLabel.text = BuildCombatTimeLeftLabel(timeLeft);
            yield return null;
        }
    }

    // popup decline click
    public void InterruptCombat()
    {
        // During the combat tutorial only the end button is hidden. Otherwise victory is judged
        // now, the battle is finalized and the result screen is shown.
        combatEndButtonTweener.PlayReverse();

        if (!Player.combatTutorialComplete)
        {
            return;
        }

        var victory = (Static.instance.sManager as BattleSManager).UpdateVictoryConditions(false);
        (Static.instance.sManager as BattleSManager).BattleFinal(victory);
        ShowCombatFinalMenu(victory);
    }

    /// <summary>
    /// Retreat is allowed only after the combat tutorial, only after the defense tutorial when in
    /// defense mode, and only in a BattleSManager scene.
    /// </summary>
    public void CancelCombat()
    {
        if (!Player.combatTutorialComplete || (defense && !PPlayer.tutorialComplete[TutorialLines.defTutor]) || !(Static.instance.sManager is BattleSManager))
        {
            return;
        }

        instance.combatButtonPanelTweener.PlayReverse();
        (Static.instance.sManager as BattleSManager).Retreat();
    }

    public void SetCombatButton(bool victory = false)
    {
        NGUITools.SetActive(interruptCombatButtonVictory, victory);
        NGUITools.SetActive(interruptCombatButtonDefeat, !victory);
    }

    /// <summary>
    /// Builds a flat task list: one header per goal, each followed by one row per condition. PvP
    /// battles with no attack price get no list.
    /// </summary>
    public void ShowCombatTasks()
    {
        var sManager = Static.instance.sManager as BattleSManager;

        if (sManager == null || sManager.doToWin.Count == 0 || ((Static.instance.sManager as PvPSManager) && pendingAttackPrice == 0))
        {
            return;
        }

        NGUITools.SetActive(combatTasks, true);
        tasksAnimationTweener.PlayForward();
        ClearCombatTasks();

        for (int i = 0; i < sManager.doToWin.Count; i++)
        {
            var item = AddCombatTask();
            item.Set(sManager.doToWin[i].name, true, null, "{0}/{1}");

            for (int j = 0; j < sManager.doToWin[i].conditions.Count; j++)
            {
                item = AddCombatTask();
                item.Set(sManager.doToWin[i].conditions[j].name, false, sManager.doToWin[i].conditions[j].progress, "{0}/{1}");
            }
        }

        UpdateCombatTasks();
    }

    /// <summary>
    /// Walks the same flat layout, where pShiftL counts the condition rows passed so far. With
    /// goals of 2 and 1 conditions, the headers are at 0 and 3 and the conditions at 1, 2 and 4.
    /// </summary>
    public void UpdateCombatTasks()
    {
        var sManager = Static.instance.sManager as BattleSManager;

        if (sManager == null || sManager.doToWin.Count == 0 || combatTasksItem.count == 0)
        {
            return;
        }

        var pShiftL = 0;

        for (int i = 0; i < sManager.doToWin.Count; i++)
        {
            var item = combatTasksItem[i + pShiftL] as CombatTaskGUIItem;
            item.UpdateProgress(null, sManager.doToWin[i].status == 1, sManager.doToWin[i].status == 2);

            for (int j = 0; j < sManager.doToWin[i].conditions.Count; j++)
            {
                pShiftL++;
                item = combatTasksItem[i + pShiftL] as CombatTaskGUIItem;
                item.UpdateProgress(sManager.doToWin[i].conditions[j].progress, sManager.doToWin[i].conditions[j].status == 1, sManager.doToWin[i].conditions[j].status == 2);
            }
        }
    }

    /// <summary>
    /// Grows the list by one item, keeps the background snap last and returns the new item.
    /// </summary>
    public CombatTaskGUIItem AddCombatTask()
    {
        var am = combatTasksItem.activeCount + 1;
        combatTasksItem.RefreshList(am);
        combatTasksBackgroundSnap.transform.SetAsLastSibling();
        combatTasksItem.grid.Reposition();
        return combatTasksItem[am - 1] as CombatTaskGUIItem;
    }

    public void HideCombatTasks()
    {
        NGUITools.SetActive(combatTasks, false);
        ClearCombatTasks();
    }

    private void ClearCombatTasks()
    {
        combatTasksItem.RefreshList(0);
    }

    //explore menu
    public void ShowExploreMenu()
    {
        exploreMenuToggle.value = true;
        HideCombatMenu();
        HideCombatFinalMenu();
        ShowResourceBars();
    }

    public void HideExploreMenu()
    {
        exploreMenuToggle.value = false;
    }

    public void OnGoHomeButton()
    {
        if ((Static.instance.sManager as ExploreSManager) != null)
        {
            (Static.instance.sManager as ExploreSManager).goHome();
        }
    }

    private void OnGoHomeButtonConfirm()
    {
        if ((Static.instance.sManager as ExploreSManager) != null)
        {
            (Static.instance.sManager as ExploreSManager).goHome();
        }
    }

    /// <summary>
    /// Asks through the return-to-town popup; confirming quits the application.
    /// </summary>
    private void Quit()
    {
        PopupGUI.instance.ShowReturnToTownConfirm(QuitConfirm, null);
    }

    private void QuitConfirm()
    {
        print("QuitConfirm()");
        Application.Quit();
    }

    /// <summary>
    /// Escape asks to quit and Z opens the art shop. Frames without any key press return at once.
    /// </summary>
    private void Update()
    {
        if (!Input.anyKeyDown)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Quit();
        }

        if (Input.GetKeyDown(KeyCode.Z))
        {
            ShowArtshop();
        }
    }


    // dialogs
    public void ShowDialogMenu()
    {
        // Opening a dialog pauses an active battle; HideDialogMenu resumes it.
        NGUITools.SetActive(dialogMenu, true);
        dialogMainTweener.PlayForward();
        PauseCombatMenu();
    }

    /// <summary>
    /// The main alpha is set to 0 before the fade routine starts, so the routine's wait loop finds
    /// it already faded.
    /// </summary>
    public void HideDialogMenu()
    {
        dialogMainTweener.value = 0;
        StartCoroutine(HideDialogRoutine());
        ResumeCombatMenu();
    }

    private void HideDialogMenuInstant()
    {
        dialogFadeTweener.PlayReverse();
        NGUITools.SetActive(dialogMenu, false);
        leftCharacterSprite.sprite2D = null;
        rightCharacterSprite.sprite2D = null;
    }

    /// <summary>
    /// Fades out and clears both portraits, waits on fixed updates until the main alpha is at or
    /// below 0.01, then resets the side tweens and deactivates the dialog.
    /// </summary>
    private IEnumerator HideDialogRoutine()
    {
        dialogFadeTweener.PlayReverse();
        SetCharacters(null, null, DialogTail.none);
        dialogMainTweener.PlayReverse();
        while (dialogMainTweener.value > 0.01f)
        {
            yield return new WaitForFixedUpdate();
        }

        dialogLeftTweener.value = 0;
        dialogRightTweener.value = 0;
        HideDialogMenuInstant();
    }

    /// <summary>
    /// Stores the keys and the format data, sets the portraits and the speaking side, and fades the
    /// background in or out. Taps are armed only when progressFunc is given. The typewriter
    /// restarts on the new text.
    /// </summary>
    public void SetDialogMenu(Sprite leftCharacter, Sprite rightCharacter, string nameKey, string speechKey, DialogTail tail, object[] speechData = null, DialogEventHandler progressFunc = null, bool fade = true)
    {
        this.nameKey = nameKey;
        this.speechKey = speechKey;
        this.speechData = speechData;
        SetCharacters(leftCharacter, rightCharacter, tail);
        if (fade)
        {
            dialogFadeTweener.PlayForward();
        }
        else
        {
            dialogFadeTweener.PlayReverse();
        }

        onDialogProgress = progressFunc;
        dialogContinueLabel.SetActive(onDialogProgress != null);
        dialogCollider.enabled = onDialogProgress != null;
        RefreshDialogLabels();
        dialogTypewriter.ResetToBeginning();
    }

    /// <summary>
    /// A null handler removes all tap handlers. A non-null handler is added to those already
    /// present, so several may run on one tap.
    /// </summary>
    public void SetDialogTapListener(DialogEventHandler progressFunc)
    {
        if (progressFunc == null)
        {
            onDialogProgress = null;
        }
        else
        {
            onDialogProgress += progressFunc;
        }

        dialogContinueLabel.SetActive(onDialogProgress != null);
        dialogCollider.enabled = onDialogProgress != null;
    }

    /// <summary>
    /// Restarts both portrait routines by name, then moves the tail and side tweens: none hides
    /// both sides, left shows the left side with the background tween reversed, and right does the
    /// opposite.
    /// </summary>
    private void SetCharacters(Sprite leftCharacter, Sprite rightCharacter, DialogTail tail)
    {
        this.leftCharacter = leftCharacter;
        this.rightCharacter = rightCharacter;
        this.tail = tail;
        StopCoroutine("LeftCharacterSwapRoutine");
        StopCoroutine("RightCharacterSwapRoutine");
        StartCoroutine("LeftCharacterSwapRoutine");
        StartCoroutine("RightCharacterSwapRoutine");

        if (tail == DialogTail.none)
        {
            dialogLeftTweener.PlayReverse();
            dialogRightTweener.PlayReverse();
        }
        else if (tail == DialogTail.left)
        {
            dialogBackgroundPositionTween.PlayReverse();
            dialogLeftTweener.PlayForward();
            dialogRightTweener.PlayReverse();
        }
        else
        {
            dialogBackgroundPositionTween.PlayForward();
            dialogLeftTweener.PlayReverse();
            dialogRightTweener.PlayForward();
        }
    }

    /// <summary>
    /// When the portrait changes, it shrinks the old one and fades it to clear over half the tween
    /// time, swaps the sprite, sizes it from the sprite bounds (extents times 100), and places it
    /// at dialogOffset plus any listed extra offset; (-270, -120) with an extra (20, 10) gives
    /// (-250, -110). The portrait then turns white and enlarged if the left side speaks, or grey
    /// and normal size otherwise. A null portrait fades to clear grey.
    /// </summary>
    private IEnumerator LeftCharacterSwapRoutine()
    {
        leftCharacterColorTween.duration = charactersTweenDuration;
        if (leftCharacter)
        {
            if (leftCharacterSprite.sprite2D != leftCharacter)
            {
                leftCharacterScaleTween.PlayReverse();
                leftCharacterColorTween.from = leftCharacterSprite.color;
                leftCharacterColorTween.to = tail == DialogTail.left ? whiteClear : greyClear;
                leftCharacterColorTween.duration = charactersTweenDuration / 2;
                leftCharacterColorTween.ResetToBeginning();
                leftCharacterColorTween.PlayForward();

                while (leftCharacterSprite.color.a > 0.01f)
                {
                    yield return null;
                }

                leftCharacterColorTween.duration = charactersTweenDuration;
                leftCharacterSprite.sprite2D = leftCharacter;
                leftCharacterSprite.width = (int)(leftCharacter.bounds.extents.x * 100);
                leftCharacterSprite.height = (int)(leftCharacter.bounds.extents.y * 100);
                var offsetIndex = dialogSprites.FindIndex(s => s == leftCharacter);
                var offset = dialogOffset;

                if (offsetIndex != -1)
                {
                    offset.x += dialogSpritesOffset[offsetIndex].x;
                    offset.y += dialogSpritesOffset[offsetIndex].y;
                }

                leftCharacterSprite.pivot = UIWidget.Pivot.Center;
                leftCharacterSprite.transform.localPosition = offset;
                leftCharacterSprite.pivot = UIWidget.Pivot.BottomRight;
            }

            leftCharacterColorTween.from = leftCharacterSprite.color;
            if (tail == DialogTail.left)
            {
                leftCharacterColorTween.to = Color.white;
                leftCharacterColorTween.ResetToBeginning();
                leftCharacterScaleTween.PlayForward();
            }
            else
            {
                leftCharacterColorTween.to = Color.grey;
                leftCharacterColorTween.ResetToBeginning();
                leftCharacterScaleTween.PlayReverse();
            }
            leftCharacterColorTween.PlayForward();
        }
        else
        {
            leftCharacterColorTween.from = leftCharacterSprite.color;
            leftCharacterColorTween.to = greyClear;
            leftCharacterColorTween.ResetToBeginning();
            leftCharacterColorTween.PlayForward();
            leftCharacterScaleTween.PlayReverse();
        }
    }

    /// <summary>
    /// Mirror of LeftCharacterSwapRoutine for the right side. The offset's x is negated, so an
    /// offset of (-250, -110) places it at (250, -110).
    /// </summary>
    private IEnumerator RightCharacterSwapRoutine()
    {
        rightCharacterColorTween.duration = charactersTweenDuration;
        if (rightCharacter)
        {
            if (rightCharacter != rightCharacterSprite.sprite2D)
            {
                rightCharacterScaleTween.PlayReverse();
                rightCharacterColorTween.from = rightCharacterSprite.color;
                rightCharacterColorTween.to = tail == DialogTail.right ? whiteClear : greyClear;
                rightCharacterColorTween.duration = charactersTweenDuration / 2;
                rightCharacterColorTween.ResetToBeginning();
                rightCharacterColorTween.PlayForward();

                while (rightCharacterSprite.color.a > 0.01f)
                {
                    yield return null;
                }

                rightCharacterColorTween.duration = charactersTweenDuration;
                rightCharacterSprite.sprite2D = rightCharacter;
                rightCharacterSprite.width = (int)(rightCharacter.bounds.extents.x * 100);
                rightCharacterSprite.height = (int)(rightCharacter.bounds.extents.y * 100);
                var offsetIndex = dialogSprites.FindIndex(s => s == rightCharacter);
                var offset = dialogOffset;

                if (offsetIndex != -1)
                {
                    offset.x += dialogSpritesOffset[offsetIndex].x;
                    offset.y += dialogSpritesOffset[offsetIndex].y;
                }

                offset.x *= -1;

                rightCharacterSprite.pivot = UIWidget.Pivot.Center;
                rightCharacterSprite.transform.localPosition = offset;
                rightCharacterSprite.pivot = UIWidget.Pivot.BottomRight;
            }

            rightCharacterColorTween.from = rightCharacterSprite.color;
            if (tail == DialogTail.right)
            {
                rightCharacterColorTween.to = Color.white;
                rightCharacterColorTween.ResetToBeginning();
                rightCharacterScaleTween.PlayForward();
            }
            else
            {
                rightCharacterColorTween.to = Color.grey;
                rightCharacterColorTween.ResetToBeginning();
                rightCharacterScaleTween.PlayReverse();
            }
            rightCharacterColorTween.PlayForward();
        }
        else
        {
            rightCharacterColorTween.from = rightCharacterSprite.color;
            rightCharacterColorTween.to = greyClear;
            rightCharacterColorTween.ResetToBeginning();
            rightCharacterColorTween.PlayForward();
            rightCharacterScaleTween.PlayReverse();
        }
    }

    /// <summary>
    /// Taps count only once the dialog has fully faded in and a handler is set.
    /// </summary>
    public void DialogClick()
    {
        if (dialogMainTweener.value < 1 || onDialogProgress == null)
        {
            return;
        }

        onDialogProgress();
    }

    /// <summary>
    /// Reapplies the format data after localizing, so the placeholders are filled again after a
    /// language change.
    /// </summary>
    private void RefreshDialogLabels()
    {
        dialogNameLabel.localize.key = nameKey;
        dialogSpeechLabel.localize.key = Localization.Get(speechKey);
        dialogNameLabel.Localize();
        dialogSpeechLabel.Localize();

        if (speechData != null)
        {
            dialogSpeechLabel.text = string.Format(dialogSpeechLabel.text, speechData);
        }
    }

    /// <summary>
    /// Resets the choice and prompts the player to pick.
    /// </summary>
    public void ShowHeroPick()
    {
        pick = 0;
        NGUITools.SetActive(heroPickMenu, true);
        heroPickMainTweener.PlayForward();
        heroPickLabel.localize.key = "gui_heropick_choose";
        heroPickLabel.Localize();
    }

    private void HideHeroPick()
    {
        heroPickMainTweener.value = 0;
        StartCoroutine(HideHeroPickRoutine());
    }

    private IEnumerator HideHeroPickRoutine()
    {
        heroPickFadeTweener.PlayReverse();
        heroPickMainTweener.PlayReverse();
        while (heroPickMainTweener.value > 0.01f)
        {
            yield return new WaitForFixedUpdate();
        }

        HideHeroPickInstant();
    }

    /// <summary>
    /// Selects the left hero, enlarges it, shrinks the right one and switches the prompt to
    /// confirm; PickRightHero is the mirror.
    /// </summary>
    public void PickLeftHero()
    {
        pick = 1;
        heroPickLeftCharacterScaleTween.PlayForward();
        heroPickRightCharacterScaleTween.PlayReverse();
        heroPickLabel.localize.key = "gui_heropick_confirm";
        heroPickLabel.Localize();
    }

    public void PickRightHero()
    {
        pick = 2;
        heroPickLeftCharacterScaleTween.PlayReverse();
        heroPickRightCharacterScaleTween.PlayForward();
        heroPickLabel.localize.key = "gui_heropick_confirm";
        heroPickLabel.Localize();
    }

    public void HideHeroPickInstant()
    {
        NGUITools.SetActive(heroPickMenu, false);
        heroPickLeftCharacterScaleTween.PlayReverse();
        heroPickRightCharacterScaleTween.PlayReverse();
    }

    /// <summary>
    /// Saves the pick as PPlayer.man and marks the gender step as done. When exactly one hero camp
    /// exists, it sets that camp's starting hero id. Then it closes the pick and asks for a name.
    /// </summary>
    public void Confirm()
    {
        if (pick == 0)
        {
            return;
        }

        PPlayer.man = pick == 1;
        PPlayer.tutorialComplete[TutorialLines.gender] = true;
        var hcl = PItem.GetAll<PHeroCamp>();

        if (hcl.Count == 1)
        {
            hcl[0].hero.id = PPlayer.man ? 84 : 85;
        }

        HideHeroPick();
        PopupGUI.instance.ShowNameInputRequest();
    }

    /// <summary>
    /// Hooks the pulse tweener's value and end callbacks; this must run before any highlight plays
    /// the tweener.
    /// </summary>
    private void InitializePulseTweener()
    {
        pulseTweener.onApplyValue = ColorApply;
        pulseTweener.onFinished = Finish;
    }

    /// <summary>
    /// Collects every BoxCollider2D below this object, inactive ones included, and keeps the fade,
    /// dialog background and popup fade colliders usable while the GUI is locked. A name that is
    /// not found adds null.
    /// </summary>
    private void InitializeGUILocks()
    {
        BoxCollider2D[] cols = GetComponentsInChildren<BoxCollider2D>(true);
        for (int i = 0; i < cols.Length; i++)
        {
            colliders.Add(cols[i]);
        }

        persistentColliders.Add(colliders.Find(c => c.name.Equals("FadeCollider")));
        persistentColliders.Add(colliders.Find(c => c.name.Equals("DialogBackground")));
        persistentColliders.Add(colliders.Find(c => c.name.Equals("Popup Fade")));
    }

    /// <summary>
    /// Queues a lock change for the end of the frame; later calls in the same frame are ignored.
    /// </summary>
    public void ToggleGUI(bool enabled, UIButton[] exeptions)
    {
        if (!toggleCharged)
        {
            StartCoroutine(ToggleGUIRoutine(enabled, exeptions));
        }
    }

    /// <summary>
    /// Locking moves each collider to the edge layer, except exceptions and persistent colliders,
    /// which stay on the GUI layer. Unlocking moves every collider back to the GUI layer, except
    /// the listed exceptions, which go to the edge layer. Drag-scroll follows the layer, but it is
    /// always turned off on exceptions.
    /// </summary>
    private IEnumerator ToggleGUIRoutine(bool enabled, UIButton[] exeptions)
    {
        toggleCharged = true;
        yield return new WaitForEndOfFrame();
        toggleCharged = false;
        guiLocked = !enabled;

        if (exeptions == null)
        {
            exeptions = new UIButton[0];
        }

        var exeptionsColliders = new List<BoxCollider2D>();

        for (int i = 0; i < exeptions.Length; i++)
        {
            exeptionsColliders.Add(exeptions[i].collider2D as BoxCollider2D);
        }

        if (!enabled)
        {
            exeptionsColliders.AddRange(persistentColliders);
        }

        for (int i = 0; i < colliders.Count; i++)
        {
            if (enabled)
            {
                if (exeptionsColliders.Contains(colliders[i]))
                {
                    ToggleExeptedSingleGUI(colliders[i].gameObject, false);
                }
                else
                {
                    ToggleSingleGUI(colliders[i].gameObject, true);
                }
            }
            else
            {
                if (exeptionsColliders.Contains(colliders[i]))
                {
                    ToggleExeptedSingleGUI(colliders[i].gameObject, true);
                }
                else
                {
                    ToggleSingleGUI(colliders[i].gameObject, false);
                }
            }
        }

        yield return null;
    }

    private void ToggleSingleGUI(GameObject go, bool enabled)
    {
        go.layer = enabled ? LayersManager.guiLayer : LayersManager.edgeLayer;
        var ds = go.GetComponent<UIDragScrollView>();

        if (ds)
        {
            ds.enabled = enabled;
        }
    }

    private void ToggleExeptedSingleGUI(GameObject go, bool enabled)
    {
        go.layer = enabled ? LayersManager.guiLayer : LayersManager.edgeLayer;
        var ds = go.GetComponent<UIDragScrollView>();

        if (ds)
        {
            ds.enabled = false;
        }
    }

    /// <summary>
    /// Puts tutorial focus on a building, clearing any earlier highlight and pointer first.
    /// ID.Scaffold targets the construction ghost; any other ID targets the first PBuilding with
    /// that data ID, printing the ID and stopping if none exists. With a callback, or for the
    /// scaffold, the building gets the pointer, the camera focus and sole clickability, the GUI is
    /// locked, and the pulse starts unless it is already running.
    /// </summary>
    public static void BuildingToggleHighlight(ID id = ID.None, DialogEventHandler call = null)
    {
        TurnOffLastHighlight();
        FloatingGUI.instance.HidePointer();
        Static.instance.MainCamera.clickableObject = null;

        // ID.None unlocks the GUI and clears the highlight, and the tap hooks with it.
        if (id == ID.None)
        {
            CityBuilding.buildingList.ForEach(x => x.tutorialProgress = null);
            instance.ToggleGUI(true, null);
            return;
        }

        CityBuilding b;

        if (id == ID.Scaffold)
        {
            if (currentConstruction == null)
            {
                return;
            }

            b = currentConstruction;
        }
        else
        {
            var pb = PItem.GetAll<PBuilding>().Find(x => x.data.getID() == (int)id);
			if(pb==null)
			{
				print (id);
				return;
			}
			else{
	
       	     b = pb.unit as CityBuilding;				
			}
        }

        if (b != null)
        {
            b.tutorialProgress = call;

            if (call != null || id == ID.Scaffold)
            {
                FloatingGUI.instance.ShowPointer(b);
                Static.instance.MainCamera.clickableObject = b.gameObject;
                Static.instance.MainCamera.target = b.transform;
                instance.ToggleGUI(false, null);

                if (!instance.pulseTweener.done)
                {
                    return;
                }

                instance.pulseTweener.PlayForward();
            }
        }
    }

    /// <summary>
    /// Wraps CallbackWrap by name for NGUI onClick lists. One shared instance lets
    /// SubscribeToButton find it and remove it.
    /// </summary>
    private void InitializeCallback()
    {
        callbackDelegate = new EventDelegate(this, "CallbackWrap");
    }

    /// <summary>
    /// Runs the pending tutorial callback, then unlocks the GUI.
    /// </summary>
    public void CallbackWrap()
    {
        if (call != null)
        {
            call();
        }

        ToggleGUI(true, null);
    }

    /// <summary>
    /// Routes the building's selection to the tutorial callback.
    /// </summary>
    private static void SubscribeToBuildingSelection(CityBuilding cb, DialogEventHandler call)
    {
        GUIManager.call = call;
        cb.onSelect = instance.CallbackWrap;
    }

    /// <summary>
    /// Makes the button the only clickable target and routes its click through CallbackWrap. A null
    /// call only clears the pending callback. The wrapper is removed from this button and from the
    /// previous target first, so it is attached to at most one button.
    /// </summary>
    private static void SubscribeToButton(UIButton button, DialogEventHandler call)
    {
        GUIManager.call = call;

        if (call == null)
        {
            return;
        }

        if (button != null && button.onClick != null && button.onClick.Contains(callbackDelegate))
        {
            button.onClick.Remove(callbackDelegate);
        }

        if (currentTargetButton != null && currentTargetButton.onClick != null && currentTargetButton.onClick.Contains(callbackDelegate))
        {
            currentTargetButton.onClick.Remove(callbackDelegate);
        }

        instance.ToggleGUI(false, new[] { button });
        button.onClick.Add(callbackDelegate);
        currentTargetButton = button;
    }

    /// <summary>
    /// Puts tutorial focus on a GUI button. Each case picks the sprites to dim, the pointer offset
    /// and direction, and the button that completes the step. Hero and barrack icons that are
    /// already done clear the callback and show nothing. For Unit, the callback also clears the
    /// highlight and closes the scroll menu. GoldMine switches the shop to the Economy category
    /// first, so card 3 exists. With a callback the sprites and pointer pulse; without one they are
    /// restored and the pointer is hidden.
    /// </summary>
    public static void ButtonToggleHighlight(TutorialButton tutorialButton, DialogEventHandler call = null)
    {
        TurnOffLastHighlight();
        var dir_x = 0;
        var offset = new Vector2(0, 0.35f);
        GUIManager.call = call;

        switch (tutorialButton)
        {
            case TutorialButton.Hero:
                dir_x = 1;
                offset.x = -0.15f;
                offset.y = 0.54f;
                var heroIcon = instance.heroIcons.list[0] as CombatIconHero;
                sprites = new[] { heroIcon.iconSprite, heroIcon.backSprite, heroIcon.back2Sprite, heroIcon.healthForeground };

                if (heroIcon.done)
                {
                    GUIManager.call = null;
                    return;
                }

                SubscribeToButton(heroIcon.iconSprite.GetComponent<UIButton>(), call);
                break;
            case TutorialButton.Barrack:
                dir_x = 1;
                offset.x = -0.15f;
                offset.y = 0.54f;
                var barrackIcon = instance.combatIcons.list[0] as CombatIconBarrack;
                sprites = new[] { barrackIcon.iconSprite };

                if (barrackIcon.done)
                {
                    GUIManager.call = null;
                    return;
                }

                SubscribeToButton(barrackIcon.iconSprite.GetComponent<UIButton>(), call);
                break;
            case TutorialButton.Shop:
                offset.y = 0.3f;
                sprites = new[] { instance.spriteRefs[0], instance.spriteRefs[1] };
                SubscribeToButton(instance.spriteRefs[0].GetComponent<UIButton>(), call);
                break;
            case TutorialButton.GoldMine:
                offset.y = 0.29f;
                BuildingCategory.activeFilter = Category.Economy;
                instance.RefreshShopLabels();
                var economyCard = instance.buildingCards.list[3] as BuildingCard;
                sprites = new[] { economyCard.icon, economyCard.islandSprite, economyCard.backgroundSprite };
                SubscribeToButton(economyCard.backgroundSprite.GetComponent<UIButton>(), call);
                break;
            case TutorialButton.HeroAltar:
                offset.y = 0.29f;
                var heroCard = instance.buildingCards.list[2] as BuildingCard;
                sprites = new[] { heroCard.icon, heroCard.islandSprite, heroCard.backgroundSprite };
                SubscribeToButton(heroCard.backgroundSprite.GetComponent<UIButton>(), call);
                break;
            case TutorialButton.Unit:
                offset.y = 0.3f;
                var uicon = GUIBarrackWindow.instance.aUnitIcons.list[0] as UnitIcon;
                sprites = new[] { uicon.backgroundSprite, uicon.portraitSprite };
                call += TurnOffLastHighlight;
                call += scrollMenu.CloseButton;
                SubscribeToButton(uicon.portraitSprite.GetComponent<UIButton>(), call);
                break;
            case TutorialButton.BuildingSelectFinish:
                offset.y = 0.29f;
                sprites = new[] { instance.spriteRefs[6], instance.spriteRefs[7] };
                SubscribeToButton(instance.spriteRefs[6].GetComponent<UIButton>(), call);
                break;
            case TutorialButton.BuildingSelectInteract:
                offset.y = 0.29f;
                sprites = new[] { instance.spriteRefs[2], instance.spriteRefs[3] };
                SubscribeToButton(instance.spriteRefs[2].GetComponent<UIButton>(), call);
                break;
            case TutorialButton.BarrackFinish:
                sprites = new[] { instance.spriteRefs[4] };
                SubscribeToButton(instance.spriteRefs[4].GetComponent<UIButton>(), call);
                break;
            case TutorialButton.GemButton:
                sprites = new[] { instance.spriteRefs[8] };
                SubscribeToButton(instance.spriteRefs[8].GetComponent<UIButton>(), call);
                dir_x = 1;
                offset.x = 0.15f;
                offset.y = 0.42f;
                break;
            case TutorialButton.ConstructionConfirm:
                sprites = new[] { FloatingGUI.instance.constructionMenuInstance.yButton };
                SubscribeToButton(FloatingGUI.instance.constructionMenuInstance.yButton.GetComponent<UIButton>(), call);
                offset.y = 0.22f;
                break;
        }

        if (call != null && sprites != null && sprites.Length > 0)
        {
            FloatingGUI.instance.ShowPointer(sprites[0].transform, offset.y, offset.x);

            switch (dir_x)
            {
                case 0:
                    FloatingGUI.instance.pointerInstance.TurnDown();
                    break;
                case -1:
                    FloatingGUI.instance.pointerInstance.TurnLeft();
                    break;
                case 1:
                    FloatingGUI.instance.pointerInstance.TurnRight();
                    break;
            }
        }

        if (call != null)
        {
            instance.pulseTweener.PlayForward();
            instance.pulseTweener.ResetToBeginning();
            instance.pulseTweener.PlayForward();
        }

        for (int i = 0; i < sprites.Length; i++)
        {
            ToggleSpriteState(sprites[i], call == null, instance.highlightColorPulse);
        }

        if (call != null)
        {
            ToggleSpriteState(FloatingGUI.instance.pointerInstance.sprite, false, instance.highlightColorPulse);
        }
        else
        {
            FloatingGUI.instance.HidePointer();
        }
    }

    /// <summary>
    /// Restores the highlighted sprites and the pointer to white with their default material,
    /// resets the pulse to its start and forgets the sprite set.
    /// </summary>
    public static void TurnOffLastHighlight()
    {
        if (sprites == null || sprites.Length == 0)
        {
            return;
        }

        instance.pulseTweener.ResetToBeginning();

        for (int i = 0; i < sprites.Length; i++)
        {
            ToggleSpriteState(sprites[i], true, Color.white);
        }

        sprites = null;
        FloatingGUI.instance.HidePointer();
        ToggleSpriteState(FloatingGUI.instance.pointerInstance.sprite,true, Color.white);
    }

    /// <summary>
    /// Pulse step: lerps between the two highlight colors and applies the result to the highlighted
    /// sprites and the pointer.
    /// </summary>
    private void ColorApply(float value)
    {
        var color = Color.Lerp(highlightColorPulse, highlightColor, value);
        var l = sprites != null ? sprites.Length : 0;

        for (int i = 0; i < l; i++)
        {
            sprites[i].color = color;
        }

        FloatingGUI.instance.pointerInstance.sprite.color = color;
    }

    /// <summary>
    /// Reverses the pulse at each end, so it keeps bouncing until it is reset.
    /// </summary>
    private void Finish(bool direction)
    {
        if (direction)
        {
            pulseTweener.PlayReverse();
        }
        else
        {
            pulseTweener.PlayForward();
        }
    }

    /// <summary>
    /// Targets that ButtonToggleHighlight knows; None has no case there.
    /// </summary>
    public enum TutorialButton
    {
        Hero,
        Barrack,
        Shop,
        GoldMine,
        HeroAltar,
        BuildingSelectFinish,
        BuildingSelectInteract,
        Unit,
        BarrackFinish,
        GemButton,
        ConstructionConfirm,
        None
    }
}
