/*
 * Runs the city's timed production (barrack unit training, hero respawns, unit and spell upgrades,
 * building construction and mine gathering) and the resource and gem payments that start it. A
 * coroutine raises the static onTick event at a fixed interval, and each busy building attaches
 * its own scan to it. A scan compares the shared currentTimestamp with a stored finish timestamp,
 * applies the result, detaches once nothing is left, and refreshes the floating GUI. On load and
 * on focus, PreProduction catches up on work whose finish time has passed and InitialSetup
 * reattaches scans for pending work. In this class every resource write goes through SetResource,
 * which clamps to resourceLimits and raises onResourceChange.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake stores the component in the static instance, and the static mine helpers reach StartMining
/// and StopMining through it, so they need a live Production in the scene.
/// </summary>
public class Production : MonoBehaviour {
		
		/*
		Handles the queued up production of unit, heroes, gems from a mine and such.
		
		
		What it does actually is:
			- Adds the action to be performed to an Observer
			- Checks every few seconds if that action can be performed
			- Triggers an event when the action is performed.
		*/
		
	
	public static double currentTimestamp { get; private set; }
	/// <summary>
	/// Keyed by ResourceType and filled by RefreshResourceLimits. SetResource and GetResourceSpace
	/// index it directly, so a type must be present before its resource is written.
	/// </summary>
	public static Dictionary<ResourceType, int> resourceLimits = new Dictionary<ResourceType, int>();
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static Production	instance;
	/// <summary>
	/// Raised by the Start coroutine every 0.05 seconds while GUIManager.inTown is true and every
	/// second otherwise. Scans attach with a -= followed by a +=, so a handler already attached
	/// once is not attached a second time.
	/// </summary>
	public static EventHandler	onTick;				// When called, x seconds have passed
	/// <summary>
	/// CompleteSpellUpgrade raises this as well, passing the spell's ID.
	/// </summary>
	public static IntEventHandler			onUnitUpgradeDone;	// When called, a onePlayer unit type in enum. has been upgraded, args: unit type
	public static BarrackEventHandler		onUnitPop;			// When called, a new unit type has been popped, arg the unit type
	/// <summary>
	/// Awake attaches RefreshResourceAmount here, and SetResource raises it with the value after
	/// clamping.
	/// </summary>
	public static ResourceChangeEventHandler onResourceChange;
	/// <summary>
	/// Also raised by CancelBuildingUpgrade when an upgrade of a building that already exists is
	/// cancelled.
	/// </summary>
	public static BuildingEventHandler	onBuildingUpgradeDone;
	public static BuildingEventHandler	onBuildingUpgradeStarted;
	
	/// <summary>
	/// Epoch for currentTimestamp. Awake sets it, and it is subtracted from the local clock to get
	/// seconds as a double.
	/// </summary>
	static System.DateTime remover;
	
	
	// After the price is computed, we need to remember it
	// Because the shortage has to be paid when the user taps ok
	
	private EventHandler	onPayAccepted;
	/// <summary>
	/// Callbacks are kept in instance fields because the popup answers later, through PayDonated or
	/// PayDeclined. A new Pay call before that answer replaces them.
	/// </summary>
	private EventHandler	onPayDeclined;
	/// <summary>
	/// Used only by PayForUnits. It receives -1 when the single unit was paid in resources, or the
	/// amount chosen in the hire popup.
	/// </summary>
	private IntEventHandler	onPayAcceptedForAmount;
	/// <summary>
	/// Whole price of the pending purchase. PayDonated subtracts cachedShortage from it and takes
	/// the remainder from the player. A null value means only gems are charged.
	/// </summary>
	private int[]			pendingPrice;

	/// <summary>
	/// Both PayDonated and PayForAmountDonated charge this value, so whatever set it last before
	/// the popup answered decides the charge.
	/// </summary>
	private static int cachedGemPrice; // the current gem price. Handy for using after calling the gui	

	////////////////////////////
	/////    PROPERTIES    /////
	////////////////////////////
	
	public static List<PBarrack> barracks
	{
		get
		{
			// A new lookup on every access, so loops over barracks re-query each time they read
			// it.
			return PItem.GetAll<PBarrack>();
		}
	}
	
	private static List<PMine> mines
	{
		get
		{
			return PItem.GetAll<PMine>();
		}
	}
	
	private static List<PStore> stores
	{
		get
		{
			return PItem.GetAll<PStore>();
		}
	}
	
	public static PLab labs
	{
		get
		{
			var l = PItem.GetAll<PLab>();
			// The first PLab found, or null when the city has none.
			return l != null && l.Count > 0 ? l[0] : null;
		}
	}
	
	public static PMageTower mageTower
	{
		get
		{
			var mt = PItem.GetAll<PMageTower>();
			return mt != null && mt.Count > 0 ? mt[0] : null;
		}
	}
	
	public static PBuilding castle
	{
		get
		{
			// Null when no building carries the castle ID.
			return PItem.GetAll<PBuilding>().Find(b => b.id == (int) ID.Building_T1_Castle);
		}
	}
	
	public static int castleLevel
	{
		get
		{
			// Zero both when there is no castle and when the castle has no unit.
			return castle != null ? castle.unit != null ? castle.unit.level : 0 : 0;
		}
	}
	
	public static bool labIsBusy
	{
		get
		{
			// Also true when no lab exists, so a missing lab reads as busy.
			return labs == null || labs != null && labs.queuedUpgrade.Key != ID.None;
		}
	}
	
	public static bool mageTowerIsBusy
	{
		get
		{
			return mageTower == null || mageTower != null && mageTower.queuedUpgrade.Key != ID.None;
		}
	}
	
	public static bool noArmy
	{
		get
		{
			// Stays true when there are no barracks, or when every stack has amount 0.
			bool noArmy = true;
			foreach(PBarrack barrack in barracks)
			{
				if(barrack.units.Exists(stack => stack.amount > 0))
				{
					noArmy = false;
					break;
				}
			}
			return noArmy;
		}
	}
	
	public static int availableBarracksAmount
	{
		get
		{
			// Counts only barracks at level 1 or above. Level 0 marks one still under
			// construction.
			int count = 0;
			List<PBarrack> barracks = PItem.GetAll<PBarrack>();
			foreach(PBarrack b in barracks)
			{
				if(b.level > 0)
				{
					count ++;
				}
			}
			return count;
		}
	}
	
	
	void Awake()
	{
		// Static handlers and helpers reach the component through this.
		instance = this;
		
		remover = new System.DateTime(1970, 1, 1, 0, 0, 0);
		// Set here as well as in Update, so PreProduction below compares against the current time
		// rather than 0.
		currentTimestamp = (System.DateTime.Now - remover).TotalSeconds;
		
		// Must run before anything calls SetResource, because the limits dictionary is empty until
		// this fills it.
		RefreshResourceLimits();
		onResourceChange += RefreshResourceAmount;
		
		// Completes work whose finish time passed while the game was not running.
		PreProduction();
	}
	
	IEnumerator OnApplicationFocus()
	{
		// Waits a frame before reattaching scans and catching up on elapsed time.
		yield return new WaitForEndOfFrame();
		// Reattaches scans first, then PreProduction finishes whatever became due while the
		// application was unfocused.
		InitialSetup();
		PreProduction();
	}
	
	void Update()
	{
		// Always keep time up to date:
		currentTimestamp = (System.DateTime.Now - remover).TotalSeconds;
	}


	void OnDestroy()
	{
		// The static events outlive this component, so tick and pop handlers are cleared to stop
		// them from running against a destroyed scene.
		instance = null;
		onTick = null;
		onUnitPop = null;
		// Only this one handler is removed. Other onResourceChange subscribers stay attached.
		onResourceChange -= RefreshResourceAmount;
	}

	IEnumerator Start()
	{
		// Waits one frame before InitialSetup, then loops for the lifetime of the component.
		yield return new WaitForEndOfFrame();
		
		InitialSetup();
		
		while(true)
		{
			// The interval is chosen again on every pass, so entering or leaving town changes the
			// tick rate on the next wait.
			yield return new WaitForSeconds(GUIManager.inTown ? 0.05f : 1f); // wait n seconds
				
			// Let everyone know a new second has passed!
			// Call the handler on this:
			
			if(onTick != null)
			{
				// Each attached scan compares currentTimestamp with its own finish time, so the
				// tick rate affects only how quickly changes are noticed, not the production
				// times.
				onTick();
			}
		}
	}
	
	IEnumerator OnLevelWasLoaded(int i)
	{
		yield return new WaitForEndOfFrame();
		InitialSetup();
	}
	
	public void Pay(EnumDictionary price, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc = null)
	{
		// Converts the dictionary into the fixed eight-slot array order of
		// ResourceDictionaryToArray.
		Pay(ResourceDictionaryToArray(price), payAcceptedFunc, payDeclinedFunc);
	}
	
	/// <summary>
	/// Charges right away when the player has every resource. Otherwise it opens the shortage
	/// popup, priced in gems for the missing part only. GetResourceShortage sets cachedShortage and
	/// GetResourceGemPrice sets cachedGemPrice, and PayDonated reads both when the player confirms.
	/// </summary>
	public void Pay(int[] price, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc) {
		
		// Remember the functions used:
		onPayAccepted = payAcceptedFunc;
		onPayDeclined = payDeclinedFunc;
		// Kept for PayDonated, which takes the part the player already owns from this.
		pendingPrice = price;
		
		// Pay for the resources:
		int[] shortage = GetResourceShortage(price);
		
		// There is nothing missing:
		if(shortage == null)
		{
			// Cannot fail here, because the shortage check just above returned null for the same
			// price.
			SubstractFromPlayer(price);
			PayAccepted();
		}
		// Gems are required:
		else
		{
			// Only most be precise with the real resources, for gems we are more relaxed in this regard
			PopupGUI.instance.ShowResourceShortage(GetResourceGemPrice(shortage), cachedShortage, PayDonated, PayDeclined);
		}
	}
	
	/// <summary>
	/// Hires units from a barrack. The per-unit price comes from ud.hirePrice at the player's level
	/// for that unit, minus one. A single affordable unit is paid in resources at once. When
	/// resources run short, a range popup opens, priced in gems at 1.25 times the resource price.
	/// The chosen amount later reaches onPayAcceptedForAmount through PayForAmountDonated.
	/// </summary>
	public void PayForUnits(IntEventHandler payAcceptedFunc, EventHandler payDeclinedFunc, int maxUnits, CityMeleeData ud, int currentAmount = 1)
	{
		
		// JUST ONE UNIT CHECK: (in private space a just one unit is bypassed)
			int levelPriceMultiplier1 = (int) ud.hirePrice[PPlayer.getLevel(ud.ID)-1]; // Multiplier based on the unit level
			// The gem quote uses 1.25 times the base price, truncated. For example, a base of 40
			// gives 50, and a base of 7 gives 8 (8.75 truncated).
			int levelPriceMultiplier2 = (int) ( 1.25f * levelPriceMultiplier1); // Multiplier based on the unit level
			// Only slot 3 is filled, which ResourceDictionaryToArray's order gives to Gold. It is
			// scaled by currentAmount.
			int[] fullPrice = new int[] { 0, 0, 0, levelPriceMultiplier1 * currentAmount, 0 }; // full unit price
		
			// These fields are shared with the Pay overloads, so an unrelated Pay call before the
			// popup answers replaces them.
			onPayAcceptedForAmount	= payAcceptedFunc; // variables to be used in external function
			onPayDeclined		= payDeclinedFunc; // variables to be used in external function
			pendingPrice		= fullPrice; // variables to be used in external function
			
			int[] shortage = GetResourceShortage(fullPrice);
			
			// Only a lone affordable unit is charged here. With no shortage and currentAmount
			// above 1, neither branch runs.
			if(currentAmount == 1 && shortage == null)
			{
				SubstractFromPlayer(fullPrice);
				// -1 tells the caller the payment went through in resources and no amount was
				// picked.
				onPayAcceptedForAmount(-1);
				return;
			} 
		
			else if(shortage != null)
			{
				// GetResourceGemPrice sets cachedGemPrice to the per-unit gem price times
				// currentAmount, which is the value PayForAmountDonated later charges.
				PopupGUI.instance.ShowUnitHireRange(ud, PayForAmountDonated, maxUnits, GetResourceGemPrice(new int[] { 0, 0, 0, (int) (levelPriceMultiplier2), 0 }, currentAmount), currentAmount, GUIBarrackWindow.instance.OrderUnitRefresh);
			}
		// END OF JUST ONE UNIT CHECK
	}
	
	/// <summary>
	/// Speeds up remaining time with gems. With time zero or less, no popup appears and neither
	/// callback runs here.
	/// </summary>
	public void Pay(float time, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, bool withResourcePurchase = false)
	{
		// Remember the functions used:
		onPayAccepted = payAcceptedFunc;
		onPayDeclined = payDeclinedFunc;
		
		if(!withResourcePurchase)
		{
			// Clearing the price makes PayDonated charge gems only. The combined overload passes
			// true so the resource price is charged as well.
			pendingPrice = null;
		}
		
		// Pay for the resources:
		
		// Shortage check:
		if(time > 0)
		{
			// Assigning inside the call records the time's gem price in cachedGemPrice before the
			// popup can answer.
			PopupGUI.instance.ShowTimeShortage(cachedGemPrice = GetTimeGemPrice(time), PayDonated, PayDeclined, withResourcePurchase);
		}
	}
	
	/// <summary>
	/// Handles a purchase that costs resources, time or both. It returns false only when the time
	/// is zero or less, nothing is short, and a finish-now popup is pending, which tells the caller
	/// nothing was started. finishPrevProduction runs before payAcceptedFunc because the combined
	/// delegate invokes them in the order they were added.
	/// </summary>
	public bool Pay(int[] price, float time, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, EventHandler finishPrevProduction)
	{
		// This also sets cachedShortage, and later steps read it.
		int[] shortage = GetResourceShortage(price);
		pendingPrice = price;
		
		// only res check
		if(time <= 0)
		{
			// If there are shortages, or no finish now is pending:
			if(shortage != null || !PopupGUI.instance.finishNowIsPending)
			{
				// Without time, this is a plain resource payment.
				Pay(price, payAcceptedFunc, payDeclinedFunc);
				return true;
			}
			// Don't do anything, return false so 
			// a channeled action can cancel 
			return false;
		}
		
		
		// Both Check (TIME + RES) or Just Time Check
		onPayAccepted 	= finishPrevProduction + payAcceptedFunc; // + operator combines methods
		onPayDeclined 	= payDeclinedFunc;
		
		// Shortage time!
		if(shortage != null)
		{
			// GetResourceGemPrice overwrites cachedGemPrice; the total is stored last so that the
			// sum is charged.
			cachedGemPrice 	= GetResourceGemPrice(shortage) + GetTimeGemPrice(time);
			// The player pays in gems for both the missing resources and the time.
			PopupGUI.instance.ShowResourceAndTimeShortage(cachedGemPrice, cachedShortage, PayDonated, PayDeclined);
		} else
		{
			// When nothing is short, cachedShortage is null, so PayDonated leaves pendingPrice
			// whole and charges the full resource price plus the time's gems.
			Pay(time, onPayAccepted, payDeclinedFunc, true);
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Confirms that the player can immediately pay with Gems instead of resources
	/// </summary>
	private void PayDonated()
	{
		// Gems are missing:
		if(emerald < cachedGemPrice)
		{
			// Not enough gems: the bank is opened, and the purchase counts as declined.
			TextGUI.instance.ShowMessage("gui_warning_nogems", TextGUI.Colors.Red);
			GUIManager.instance.ShowBankMenu();
			PayDeclined();
			return;
		}
		
		// Resources are missing:
		if(pendingPrice != null)
		{
			// Only the owned part is taken in resources. For example, a price of 50 gold with 30
			// owned gives a shortage of 20, so 30 gold is taken here and the 20 is covered by
			// gems.
			pendingPrice = Substract(pendingPrice, cachedShortage);
		}
		
		// Fails if resources dropped while the popup was open, because SubstractFromPlayer checks
		// the shortage again.
		if(pendingPrice != null && !SubstractFromPlayer(pendingPrice))
		{
			TextGUI.instance.ShowMessage("gui_warning_noresources", TextGUI.Colors.Red);
			PayDeclined();
			return;
		}
		
		// Take the gems from the player:
		emerald -= cachedGemPrice;
		
		// Gems are taken only after the resource part succeeded, so a decline above leaves gems
		// untouched.
		PayAccepted();
	}
	
	// EXCEPTION PURPOSE ONLY
	private void PayForAmountDonated(int amount)
	{
		
		// Gem-only counterpart of PayDonated for the hire popup. No resources are taken.
		if(emerald < cachedGemPrice)
		{
			TextGUI.instance.ShowMessage("gui_warning_nogems", TextGUI.Colors.Red);
			GUIManager.instance.ShowBankMenu();
			PayDeclined();
			return;
		}
	
		// Take the gems from the player:
		emerald -= cachedGemPrice;
		
		// Passes on the amount chosen in the popup.
		PayForAmountAccepted(amount);
	}
	
	/// <summary>
	/// Invokes onPayAccepted when one is set. The callback may be a combined delegate from the
	/// time-and-resource overload.
	/// </summary>
	private void PayAccepted()
	{
		if(onPayAccepted != null)
		{
			onPayAccepted();
		}
	}
	// EXCEPTION PURPOSE ONLY
	private void PayForAmountAccepted(int amount)
	{
		if(onPayAcceptedForAmount != null)
		{
			onPayAcceptedForAmount(amount);
		}
	}
	
	/// <summary>
	/// Invokes onPayDeclined when one is set. It may be null because payDeclinedFunc is optional.
	/// </summary>
	private void PayDeclined()
	{
		if(onPayDeclined != null)
		{
			onPayDeclined();
		}
	}
	
	// Returns the amount in number
	private static int GetResourceGemPrice(int[] resources, int copyCount = 1)
	{
		// Gem cost is summed unrounded across all slots and rounded up once at the end.
		float gemCost = 0f;
		for(int i= 0; i < resources.Length;i++)
		{
			// Slot i is read as ResourceType (i+1), the same mapping used by the other array
			// helpers.
			gemCost += GamePricing.resPrice((ResourceType) (i+1), resources[i]);
		}
		
		// Multiplies after rounding, so a sum of 12.3 with copyCount 3 gives 13 × 3 = 39. The
		// result is also stored in cachedGemPrice.
		return cachedGemPrice = Mathf.CeilToInt(gemCost) * copyCount;
	}
	
	/// <summary>
	/// Rounds GamePricing.speedUpPrice up to a whole gem count.
	/// </summary>
	public static int GetTimeGemPrice(float time)
	{
		// Only a price; the windows' labels show it on every tick, so it leaves cachedGemPrice,
		// which a shown popup charges, as it is.
		return Mathf.CeilToInt(GamePricing.speedUpPrice(time));
	}
	
	
	//////////////////////////////////
	//////    RESOURCE MATHS    //////
	//////////////////////////////////
	
	public static int[] ResourceDictionaryToArray(Dictionary<ResourceType, int> resourceDictionary)
	{
		// Fixed order: Wood, Stone, Iron, Gold, Gem, Token, RatingTD, RatingPvP. Missing keys give
		// 0, and keys outside these eight are dropped.
		return new int[] {resourceDictionary.ContainsKey(ResourceType.Wood) 	? resourceDictionary[ResourceType.Wood] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Stone) 	? resourceDictionary[ResourceType.Stone] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Iron) 	? resourceDictionary[ResourceType.Iron] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Gold) 	? resourceDictionary[ResourceType.Gold] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Gem) 		? resourceDictionary[ResourceType.Gem] 		: 0,
						  resourceDictionary.ContainsKey(ResourceType.Token) 	? resourceDictionary[ResourceType.Token] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.RatingTD) ? resourceDictionary[ResourceType.RatingTD] : 0,
						  resourceDictionary.ContainsKey(ResourceType.RatingPvP)? resourceDictionary[ResourceType.RatingPvP] : 0
						  }; 
	}

	/// <summary>
	/// Same layout as the Dictionary overload, with each stored value cast to int.
	/// </summary>
	public static int[] ResourceDictionaryToArray(EnumDictionary resourceDictionary)
	{
		return new int[] {resourceDictionary.ContainsKey(ResourceType.Wood) 	? (int) resourceDictionary[ResourceType.Wood] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Stone) 	? (int) resourceDictionary[ResourceType.Stone] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Iron) 	? (int) resourceDictionary[ResourceType.Iron] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Gold) 	? (int) resourceDictionary[ResourceType.Gold] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Gem) 		? (int) resourceDictionary[ResourceType.Gem] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.Token) 	? (int) resourceDictionary[ResourceType.Token] 	: 0,
						  resourceDictionary.ContainsKey(ResourceType.RatingTD) ? (int) resourceDictionary[ResourceType.RatingTD] : 0,
						  resourceDictionary.ContainsKey(ResourceType.RatingPvP)? (int) resourceDictionary[ResourceType.RatingPvP] : 0
						  }; 
	}
	
	/// <summary>
	/// Converts the dictionary to the eight-slot array and adds it through the array overload.
	/// </summary>
	public static void AddToPlayer(Dictionary<ResourceType, int> resourceDictionary)
	{
		AddToPlayer(ResourceDictionaryToArray(resourceDictionary));
	}

	public static void AddToPlayer(EnumDictionary resourceDictionary)
	{
		AddToPlayer(ResourceDictionaryToArray(resourceDictionary));
	}
	
	/// <summary>
	/// Adds slot by slot through SetResource, so each type is capped at its limit and raises its
	/// own change event.
	/// </summary>
	public static void AddToPlayer(int[] resources)
	{
		for(int i= 0; i < resources.Length;i++)
		{
			SetResource((ResourceType) (i+1), GetResource((ResourceType) (i+1)) + resources[i]);
		}
	}
	
	/// <summary>
	/// Also capped by SetResource. A negative amount subtracts, with a floor of 0.
	/// </summary>
	public static void AddToPlayer(ResourceType type, int amount)
	{
		SetResource(type, GetResource(type) + amount);
	}
	
	/// <summary>
	/// Written by every GetResourceShortage call, including the one inside SubstractFromPlayer.
	/// PayDonated reads the latest value.
	/// </summary>
	private static int[] cachedShortage {get; set;} // the current shortage. Handy for using when the player pay for the remaining resources with gems
	
	// Returns the amount of resources the player is missing for each type
	// a value of 0 means the player has enough of that resource
	private static int[] GetResourceShortage(int[] resources)
	{
		// The result array has the same length as the price array.
		int[] s = new int[resources.Length];
		int pValue, rValue, value;
		bool res = false;
		
		for(int i=0; i < resources.Length; i++)
		{
			// Reads the player's stock for the type at i+1. That type needs an entry in
			// PPlayer.resources.
			pValue = PPlayer.resources[(ResourceType) (i + 1)];
			rValue = resources[i];
			// Positive means missing. For example, a price of 50 with 30 owned gives 20.
			value = rValue - pValue;
			
			// Returns null when nothing is missing. Otherwise it returns the whole array with 0
			// for covered slots, and caches the result either way.
			if(value > 0)
			{
				res = true;
				s[i] = value;
			}
			else
			{
				s[i] = 0;
			}
		}
		
		// if are missing some resources, return full array, else null
		return cachedShortage =  res ? s : null;
	}
	
	/// <summary>
	/// Converts and then takes resources through the array overload, so a shortage leaves
	/// everything untouched.
	/// </summary>
	public static bool SubstractFromPlayer(EnumDictionary resources)
	{
		return SubstractFromPlayer(ResourceDictionaryToArray(resources));
	}
	
	private static bool SubstractFromPlayer(int[] resources)
	{
		// An empty or null price counts as paid.
		if(resources == null || resources.Length == 0)
		{
			return true;
		}
		
		// No resources, don't try
		if(GetResourceShortage(resources) != null)
		{
			// All or nothing: nothing is taken unless every slot is covered.
			return false;
		}
		
		ResourceType type;
		for(int i=0; i < resources.Length; i++)
		{
			type = (ResourceType)(i+1);
						
			// Writes through SetResource, so listeners hear about each type that was charged.
			SetResource(type, PPlayer.resources[type] - resources[i]);
		}
		
		return true;
	}
	
	// Clever subtraction A - B
	private static int[] Substract(int[] resourcesA, int[] resourcesB)
	{
		// A null or empty B returns A itself, not a copy.
		if(resourcesB == null || resourcesB.Length == 0)
		{
			return resourcesA;
		}
		
		// Sized to the longer array and subtracted slot by slot.
		int longestArrayLength = Mathf.Max(resourcesA.Length, resourcesB.Length);
		
		int[] result = new int[longestArrayLength];
		for(int i = 0; i < longestArrayLength; i++)
		{
			result[i] = resourcesA[i] - resourcesB[i];
		}
		
		return result;
	}
	
	// Clever addition A + B : blank for 0
	public static int[] Add(int[] resourcesA, int[] resourcesB)
	{
		// A null or empty B returns A itself, not a copy.
		if(resourcesB == null || resourcesB.Length == 0)
		{
			return resourcesA;
		}
		
		int longestArrayLength = Mathf.Max(resourcesA.Length, resourcesB.Length);
		
		int[] result = new int[longestArrayLength];
		for(int i = 0; i < longestArrayLength; i++)
		{
			// Missing slots count as 0. For example, {1,2} + {3} gives {4,2}.
			result[i] = (i < resourcesA.Length ? resourcesA[i] : 0) + (i < resourcesB.Length ? resourcesB[i] : 0);
		}
		
		return result;
	}
	
	///////////////////////////
	//////    SINGLES    //////
	///////////////////////////
	
	static int wood
	{
		get
		{
			return PPlayer.resources[ResourceType.Wood];
		}
		
		set
		{
			SetResource(ResourceType.Wood, value);
		}
	}

	static int stone
	{
		get
		{
			return PPlayer.resources[ResourceType.Stone];
		}
		
		set
		{
			SetResource(ResourceType.Stone, value);
		}
	}

	static int iron
	{
		get
		{
			return PPlayer.resources[ResourceType.Iron];
		}
		
		set
		{
			SetResource(ResourceType.Iron, value);
		}
	}
	
	static int gold
	{
		get
		{
			return PPlayer.resources[ResourceType.Gold];
		}
		
		set
		{
			SetResource(ResourceType.Gold, value);
		}
	}
	
	/// <summary>
	/// Gems. Setting this goes through SetResource, so it is clamped and raises onResourceChange.
	/// </summary>
	static int emerald
	{
		get
		{
			return PPlayer.resources[ResourceType.Gem];
		}
		
		set
		{
			SetResource(ResourceType.Gem, value);
		}
	}

	/// <summary>
	/// Negative when the stock is above the limit.
	/// </summary>
	public static int GetResourceSpace(ResourceType type)
	{
		return resourceLimits[type] - PPlayer.resources[type];
	}
	
	// HELPERS:
	public static void SetResource(ResourceType type, int value)
	{	
		// Clamped to the range from 0 to the limit. For example, with a limit of 100, a value of
		// 130 is stored as 100 and the excess is lost.
		value = Mathf.Clamp(value, 0, resourceLimits[type]);
		PPlayer.resources[type] = value;
		
		// Store and mine warnings exist only in town.
		if(GUIManager.inTown)
		{
			FloatingGUI.instance.SetMineWarnings(type);
			FloatingGUI.instance.SetStoreWarnings(type);
		}
		
		
		// Listeners receive the value after clamping.
		if(onResourceChange != null)
		{
			onResourceChange(type, value);
		}
		
	}
	
	private static int GetResource(ResourceType type)
	{
		return PPlayer.resources[type];
	}

	/// <summary>
	/// True when the stock has reached the limit or gone past it.
	/// </summary>
	public static bool ResourceIsOverloaded(ResourceType rt)
	{
		return PPlayer.resources[rt] >= resourceLimits[rt];
	}
	
	// THIS IS THE CAPACITY ALREADY TAKEN BY THE UNITS
	// AND THE QUEUED UNITS OF A BARRACK, BY THEIR HIRE ROOM
	public static int GetBarrackUnitAmount(PBarrack b)
	{
		// Capacity counts each unit's hireRoom, not the number of units. For example, 3 units of
		// room 2 plus one queued unit of room 5 give 11.
		int count = 0;
		
		for(int i = 0; i < b.units.Count; i++)
		{
			// Casts each stack's data to CityMeleeData, then to MeleeData, to reach hireRoom.
			count += ((b.units[i].data as CityMeleeData).data as MeleeData).hireRoom*b.units[i].amount;
		}
		
		for(int j = 0; j < b.queue.Count; j++)
		{
			count += ((b.queue[j].data as CityMeleeData).data as MeleeData).hireRoom*b.queue[j].amount;
		}
		
		return count;
	}
	
	public static int GetBarrackCapacity(PBarrack b)
	{
		// A barrack still under construction (level 0) holds no one yet.
		return b.level > 0 ? (b.data as BarrackData).capacity[b.level-1] : 0;
	}
	
#region BARRACKS
	
	// Alias
	public static float GetCurrentUnitProgress(PBuilding b)
	{
		// Casts to PBarrack, so a building of another type gives 0.
		return GetCurrentUnitProgress(b as PBarrack);
	}
	
	public static float GetCurrentUnitTrainingTime(PBuilding b)
	{
		return GetCurrentUnitTrainingTime(b as PBarrack);
	}
	
	public static float GetCurrentUnitProgress(PBarrack b)
	{
		// Seconds elapsed on the unit in training: now minus (finish minus duration). For example,
		// a 600-second unit finishing 400 seconds from now gives 200.
		return (float) (currentTimestamp - b.finishTimestamp + GetCurrentUnitTrainingTime(b));
	}
	
	public static float GetCurrentUnitTrainingTime(PBarrack b)
	{
		// Depends only on the head of the queue. hireTime is multiplied by 60 to get seconds. An
		// empty queue or a null barrack gives 0.
		return ((b == null || b.queue.Count == 0) ? 0 : Item.GetAll<CityMeleeData>().Find(u => u.ID == b.queue[0].id).hireTime * 60f);
	}
	
	// Total seconds for the queue to end
	public static float GetTotalTrainingTime(PBarrack b)
	{
		// An empty queue or a null barrack needs no time.
		if(b == null || b.queue.Count < 1)
		{
			return 0;
		}
		
		// Time left on the unit in progress, plus the head stack's other units at the head type's
		// time.
		double remainingTime = b.finishTimestamp + ((b.queue[0].amount - 1) * GetCurrentUnitTrainingTime(b));
		for(int i = 1; i < b.queue.Count; i++)
		{
				// The rest of the stacks each add amount times their own hireTime in seconds.
				remainingTime += (b.queue[i].amount) * ((b.queue[i].data as CityMeleeData)).hireTime * 60f;
		}
		// For example, the head unit ends in 50 seconds with 2 more at 120 seconds, and the next
		// stack has 2 at 60 seconds: 50 + 240 + 120 = 410.
		return (float) (remainingTime - currentTimestamp);
	}
	
	static void SetFinishTimestamp(PBarrack b)
	{
		// Starts the full training time of the new head unit from now.
		b.finishTimestamp = currentTimestamp + GetCurrentUnitTrainingTime(b);
	}
	
	/// <summary>
	/// Attached to onTick through the barrack's QueueScan. Each call pops at most one finished
	/// unit, which ends up in the barrack's stacks, and starts the next unit's timer from now.
	/// </summary>
	public static void BarrackQueueScan(PBarrack barrack)
	{
		
		// FIRST UPDATE TO ENABLE QUICK (NOT WARMS) -> BARRACK SIDE
		
			if(currentTimestamp > barrack.finishTimestamp)
			{
				
				// Nothing left to train, so the scan detaches.
				if(barrack.queue.Count == 0) // LOGICA EN LA QUEUE 
				{
					onTick -= barrack.QueueScan;
					Production.UpdateBarrackProgress(barrack); // THIS IS THEN NEW BARRACK PROGRESS
				}
				else
				{		
				// Read before UnitTrainingLogic, which may remove the head stack.
				int newUnitType = barrack.queue[0].id;
				// Moves one unit from the queue to the barrack's stacks.
				UnitTrainingLogic(barrack);
				
				if(barrack.queue.Count == 0)
				{
					onTick -= barrack.QueueScan;
				}
				else
				{
					// A fresh timestamp in the future stops the nested scan inside
					// UpdateBarrackProgress from popping a second unit.
					SetFinishTimestamp(barrack); // do not use where zeroth
				}
				
				// UpdateBarrackProgress runs BarrackQueueScan again when units remain, and the new
				// finish time keeps that call from doing anything.
				Production.UpdateBarrackProgress(barrack); // THIS IS THEN NEW BARRACK PROGRESS
	
				// Raised after the queue and stacks are updated, so listeners see the new counts.
				if(onUnitPop != null)
				{
					onUnitPop(barrack, Item.GetAll<CityMeleeData>().Find(u => u.ID == newUnitType)); // VOID: function event
				}
				
				// The visual barrack exists only while the scene has the unit.
				if(barrack.unit)
				{
					((Barrack)barrack.unit).SmoothPopulateBarrack(newUnitType);
				}
				}
			}
		
		// END OF UPDATE -> BARRACK SIDE
	}
	
	
	/// <summary>
	/// Takes one unit off the head stack, drops the stack at zero, and adds the unit to the
	/// matching stack.
	/// </summary>
	private static void UnitTrainingLogic(PBarrack barrack)
	{
		int newUnitType = barrack.queue[0].id;
		// Assumes a non-empty queue, which every caller checks first.
		barrack.queue[0].amount --;
		
		if(barrack.queue[0].amount == 0)
		{
			barrack.queue.RemoveAt(0);
		}
		
#region UnitStackDict
		// An existing stack of that type grows. Otherwise a new stack is made at the player's
		// current level for the type.
		PUnitStack us = barrack.units.Find(unit => unit.id == newUnitType);
		if(us != null)
		{
			us.amount ++;
		}
		else
		{
			PUnitStack unitStack = new PUnitStack();
				unitStack.id 	= newUnitType;
				unitStack.level	= PPlayer.getLevel(newUnitType);
				unitStack.amount	= 1;
			
			barrack.units.Add(unitStack);
		}
#endregion
	}
	
	
	/// <summary>
	/// Cancels one ordered unit of this type. It returns false when the type is not queued. No
	/// resources are refunded here.
	/// </summary>
	public bool CancelUnit(PBarrack b, CityMeleeData ut)
	{
		// Each type has at most one queued stack, because OrderUnit grows an existing stack.
		PUnitStack s = b.queue.Find(unit => unit.id == ut.ID);

		if(s == null)
		{
			return false;
		}

		// Perform ordering for given unit stack pair:
		if(s.amount <= 1) // IF THE UNIT IS THE ONLY ONE ORDERED FROM ITS TYPE
		{
			// Removing the head stack while others remain starts the next head's full timer from
			// now.
			if(ut.ID == b.queue[0].id && b.queue.Count > 1) // IF ITS ALSO FIRST IN THE LINE
			{
				b.queue.Remove(s);
				if(b.queue.Count > 0)
				{	
					SetFinishTimestamp(b);
				}
			}
			else
			{
				b.queue.Remove(s);
				// UpdateBarrackProgress below reattaches the scan if stacks remain.
				onTick -= b.QueueScan;
			}
			
			Production.UpdateBarrackProgress(b);
		}
		else 
		{
			// Several units of this type are ordered, so only the count drops and the timer keeps
			// running.
			s.amount --;
		}
		
		return true;
	}
	
	/// <summary>
	/// Finishes every queued unit of the barrack at index i in the barracks list at once, merging
	/// them into its stacks.
	/// </summary>
	public void CompleteAllQueues(int i)
	{	
		// New stacks take the player's current level for that type.
		foreach(PUnitStack u in barracks[i].queue)
		{
			PUnitStack queueUnitStack = u;
			PUnitStack s = barracks[i].units.Find(unit => unit.id == queueUnitStack.id);
			
			if(s != null)
			{
				s.amount += queueUnitStack.amount;
			} else
			{
				PUnitStack newUnitStack = new PUnitStack();
				newUnitStack.id 	= queueUnitStack.id;
				newUnitStack.level 	= PPlayer.getLevel(queueUnitStack.id);
				newUnitStack.amount 	= queueUnitStack.amount;
				
				barracks[i].units.Add(newUnitStack);
			}
		}
		
		// Cleared after the loop, because the loop enumerates the queue.
		barracks[i].queue.Clear();
		onTick -= barracks[i].QueueScan;
		
		Production.UpdateBarrackProgress(barracks[i]);
		((Barrack)barracks[i].unit).Repopulate();
	}
	
	// Add units to a stack of a barrack
	public void AddUnits(PBarrack b, CityMeleeData ut, int amount)
	{
		PUnitStack s = b.units.Find(unit => unit.id == ut.ID);
		
		if(s != null)
		{
			s.amount += amount;
		} else
		{
			PUnitStack newUnitStack = new PUnitStack();
			newUnitStack.id	 	= ut.ID;
			newUnitStack.level	= PPlayer.getLevel(ut.ID);
			newUnitStack.amount	= amount;
			
			b.units.Add(newUnitStack);
		}
		
		((Barrack) b.unit).Repopulate();
		// Run after Repopulate so the notification reflects the new total in GetBarrackUnitAmount.
		UpdateBarrackProgress(b);
	}
	
	/// <summary>
	/// Queues one unit of this type. The type joins its existing stack or goes to the back as a new
	/// one. It always returns true, and no capacity check happens here.
	/// </summary>
	public bool OrderUnit(PBarrack b, CityMeleeData ut)
	{
		PUnitStack s = b.queue.Find(unit => unit.id == ut.ID);
		
		// Perform ordering for given unit stack pair:
		if(s != null) // IF THERE IS FOUND A SCORE
		{
			// An existing stack grows without touching the timer, even when it is the head.
			s.amount ++;
		} else // IF THE UNIT TYPE IS NOT FOUND IN THE QUEUE -> IS NEW
		{ // CREATES NEW QUEUE
			PUnitStack newUnitStack = new PUnitStack();
			newUnitStack.id	 		= ut.ID;
			newUnitStack.amount		= 1;
			
			b.queue.Add(newUnitStack);
			
			// THIS IS WHERE THE TIMER LOGIC APPEERS FOR INDIVIDUAL BARRACKS!
			if(b.queue.Count == 1)
			{
				// Only the first stack in an empty queue starts the timer. Later stacks wait
				// behind it.
				SetFinishTimestamp(b);
				onTick -= b.QueueScan;
				onTick += b.QueueScan;
			}
		}
		
		UpdateBarrackProgress(b);
		
		return true;
	}
	
	/// <summary>
	/// Refreshes a barrack's GUI after any queue change. While units are queued, the scan stays
	/// attached and the progress bar refreshes. Otherwise the bar is hidden and a notification
	/// shows when free room is at least 2.
	/// </summary>
	public static void UpdateBarrackProgress(PBarrack barrack)
	{
		
		// An empty queue has nothing to scan, and its scan would come back here.
		if(barrack.queue.Count > 0)
			BarrackQueueScan(barrack);
		
		// Checked again because the scan above may have emptied the queue.
		if(barrack.queue.Count > 0)
		{
			// Remove and reattach the event handler to update it
			onTick -= barrack.QueueScan;
			onTick += barrack.QueueScan;
			
			FloatingGUI.instance.HideBuildingNotification(barrack);		
			FloatingGUI.instance.RefreshProductionProgress(barrack);
		}
		else
		{
			
			// With an empty queue, the free room decides the notification. For example, capacity
			// 20 with 19 used gives 1, so the notification is hidden.
			FloatingGUI.instance.HideBuildingProductionProgress(barrack);
			// This barrack has capacity:
			if((GetBarrackCapacity(barrack) - GetBarrackUnitAmount(barrack)) > 1)
			{
				FloatingGUI.instance.ShowBuildingNotification(barrack); // notification setup
			} else
			{
				FloatingGUI.instance.HideBuildingNotification(barrack);
			}
		}
	}
#endregion
	
#region HEROES
	
	// Alias
	public static float GetHeroRespawnProgress(PBuilding b)
	{
		// Casts to PHeroCamp, so a building of another type does not fit this overload.
		return GetHeroRespawnProgress(b as PHeroCamp);
	}
	
	public static float GetHeroRespawnProgress(PHeroCamp h)
	{
		// Seconds elapsed of the respawn, measured the same way as the barrack progress.
		return (float) (currentTimestamp - h.hero.respawnTimestamp + GetHeroRespawnDuration(h));
	}
	
	/// <summary>
	/// The respawn ends one full duration from now.
	/// </summary>
	static void SetFinishTimestamp(PHeroCamp h)
	{
		h.hero.respawnTimestamp = currentTimestamp + GetHeroRespawnDuration(h);
	}
	
	public static float GetHeroRespawnDuration(PBuilding b)
	{
		PHeroCamp h = b as PHeroCamp;
		
		if(h == null || h.hero == null)
		{
			// A non-camp building, or a camp without a hero, reports 120 seconds.
			return 120;
		}
		
		return GetHeroRespawnDuration(h.hero);
	}
	
	public static float GetHeroRespawnDuration(PHero h)
	{
		// 60 seconds per level plus one. For example, level 2 gives 180 seconds.
		return 60 * (h.level + 1);
	}
	
	public static float GetHeroRespawnTime(PHeroCamp h) // Zeroth HeroRespawnTime scan
	{
		// Negative when the hero is idle with timestamp 0. BuildingIsCurrentlyBusy then counts the
		// camp as free.
		return h == null ? 0 : (float) (h.hero.respawnTimestamp - currentTimestamp);
	}
	
	public static void QueueScan(PHeroCamp h) // Template function for event handler
	{
		// Finishes once the respawn time has passed. Otherwise it only refreshes the bar.
		if(currentTimestamp > h.hero.respawnTimestamp)
		{
			CompleteHeroRespawn(h);
		}
		else
		{
			UpdateHeroRespawnProgress(h);
		}
	}
	
	public void HeroRespawn(PHero h)
	{
		// Matches the camp by hero id. Nothing happens when no camp holds this hero.
		PHeroCamp camp = PItem.GetAll<PHeroCamp>().Find(c => c.hero.id == h.id);
		if(camp != null)
		{
			HeroRespawn(camp);
		}
	}
	
	public void HeroRespawn(PHeroCamp h)
	{
		
		// Restarts the timer from now even when a respawn is already running.
		SetFinishTimestamp(h);
		onTick -= h.QueueScan;
		onTick += h.QueueScan;
		UpdateHeroRespawnProgress(h);
		
	}
	
	////////////////////////////////
	public static void CompleteHeroRespawn(PHeroCamp h)
	{
		// The handler is removed three times, which takes off up to three attachments.
		onTick -= h.QueueScan;
		onTick -= h.QueueScan;
		onTick -= h.QueueScan;
		
		// A zero timestamp marks the hero as idle, and InitialSetup and HeroCampPreProduction skip
		// it.
		h.hero.respawnTimestamp = 0;
		
		UpdateHeroRespawnProgress(h);
		// The hero's name is looked up from its data ID through Localization.
		TextGUI.instance.ShowMessage("gui_message_herorespcomplete", TextGUI.Colors.Purple, Localization.Get(((ID)h.hero.data.getID()).ToString()));
		
	}
	////////////////////////////////
	public static void UpdateHeroRespawnProgress(PHeroCamp h)
	{
		// Both checks may hold. An idle hero with timestamp 0 fails the first and passes the
		// second, so its bar is hidden.
		if(h.hero.respawnTimestamp > 0)
		{
			FloatingGUI.instance.RefreshProductionProgress(h);
		}
		
		if(h.hero.respawnTimestamp <= currentTimestamp)
		{
			FloatingGUI.instance.HideBuildingProductionProgress(h);
		}
	}
#endregion

#region LABS
	
	// Alias
	public static float GetUnitUpgradeProgress(PBuilding b)
	{
		// Casts to PLab, so a building of another type does not fit this overload.
		return GetUnitUpgradeProgress(b as PLab);
	}
	
	/// <summary>
	/// Seconds elapsed on the queued upgrade: now minus (finish minus duration).
	/// </summary>
	public static float GetUnitUpgradeProgress(PLab l)
	{
		return (float) (currentTimestamp - l.finishTimestamp + GetUnitUpgradeDuration(l));
	}
	
	/// <summary>
	/// The queued upgrade ends one full duration from now.
	/// </summary>
	static void SetFinishTimestamp(PLab l)
	{
		l.finishTimestamp = currentTimestamp + GetUnitUpgradeDuration(l);
	}
	
	// Alias
	public static float GetUnitUpgradeDuration(PBuilding b)
	{
		// Casts to PLab, so a building of another type does not fit this overload.
		return GetUnitUpgradeDuration(b as PLab);
	}
		
	public static float GetUnitUpgradeDuration(PLab l)
	{
		// buildingTime is indexed by the current level, so buildingTime[level] is the time to
		// reach level plus one, in minutes times 60.
		return Item.GetAll<CityMeleeData>().Find(u => u.ID == (int) l.queuedUpgrade.Key).buildingTime[PPlayer.getLevel((int) l.queuedUpgrade.Key)] * 60;
	}
	
	public static float GetUnitUpgradeTime(PLab l) // 0th scan
	{
		// Zero when there is no lab or nothing is queued.
		return l == null ? 0 
			: l.queuedUpgrade.Key == ID.None ? 0
			: (float) (l.finishTimestamp - currentTimestamp);
	}
	
	/// <summary>
	/// The upgrade completes once the finish time has passed.
	/// </summary>
	public static void QueueScan(PLab labs)
	{
		if(currentTimestamp > labs.finishTimestamp)
		{
			CompleteUnitUpgrade();
		}
	}
	
	/// <summary>
	/// Queues the next level of a unit in the lab. It returns false at the maximum level. The lab
	/// holds one upgrade, and this overwrites whatever was queued.
	/// </summary>
	public bool UpgradeUnit(CityMeleeData ut)
	{
		// No more upgrades:
		if(PPlayer.getLevel(ut.ID) + 1 > ut.maxLevel)
		{
			return false;
		}
		
		// Key is the unit type, and value is the target level.
		labs.queuedUpgrade = new KeyValuePair<ID, int>((ID) ut.ID, PPlayer.getLevel(ut.ID) + 1);

		// Needs queuedUpgrade set first, because the duration looks up the queued key.
		SetFinishTimestamp(labs);
		onTick -= labs.QueueScan;
		onTick += labs.QueueScan;
		UpdateLabProgress();
		
		return true;
	}
	
	private static void UnitUpgradeLogic(PLab l)
	{
		// Read before the lab entry is reset below.
		int unitType = (int) l.queuedUpgrade.Key;
		int level = l.queuedUpgrade.Value;
		
		PPlayer.setLevel(unitType, level);
		// Stacks already in barracks take the new level too, and units hired later read it from
		// PPlayer.
		foreach(PBarrack b in barracks)
			b.units.FindAll(s => s.id == unitType).ForEach(s => s.level = level);
		
		// ID.None with finishTimestamp 0 marks the lab idle, so InitialSetup and LabPreProduction
		// skip it.
		l.queuedUpgrade = new KeyValuePair<ID, int>(ID.None, 0);
		l.finishTimestamp = 0;
		
		// The message shows the name of the unit's MeleeData ID.
		int ofID = Item.GetAll<CityMeleeData>().Find(csd => csd.ID == unitType).data.ID;
		
		TextGUI.instance.ShowMessage("gui_message_upgradecomplete_default", TextGUI.Colors.Purple, Localization.Get(((ID)ofID).ToString()), level.ToString()); 
	}
	
	public static void CompleteUnitUpgrade()
	{			
		// Saved before UnitUpgradeLogic clears queuedUpgrade.
		int unitType = (int) labs.queuedUpgrade.Key;
		UnitUpgradeLogic(labs);
		onTick -= labs.QueueScan;
		
		// Raised only by an upgrade completed in play. LabPreProduction applies overdue upgrades
		// without raising it.
		if(onUnitUpgradeDone != null)
		{
			onUnitUpgradeDone(unitType);
		}
		UpdateLabProgress();
	}
	
	/// <summary>
	/// Expects labs to be non-null. UpdateNotifications checks before calling.
	/// </summary>
	public static void UpdateLabProgress()
	{
		// If is working on an upgrade:
		if(labs.queuedUpgrade.Key != ID.None)
		{
			// A running upgrade shows progress instead of the idle notification.
			FloatingGUI.instance.RefreshProductionProgress(labs);
			FloatingGUI.instance.HideBuildingNotification(labs);
		}
		else
		{
			// An idle lab shows a notification only when Player.canGradeUnits is true.
			FloatingGUI.instance.HideBuildingProductionProgress(labs);	
			// Can some unit be upgraded?
			if(Player.canGradeUnits)
			{
				FloatingGUI.instance.ShowBuildingNotification(labs);
			} else
			{
				FloatingGUI.instance.HideBuildingNotification(labs);
			}
		}
	}
#endregion

#region MAGE TOWER

	// Alias
	public static float GetSpellUpgradeProgress(PBuilding b)
	{
		return GetSpellUpgradeProgress(b as PMageTower);
	}

	/// <summary>
	/// Seconds elapsed on the queued spell upgrade, measured the same way as the lab.
	/// </summary>
	public static float GetSpellUpgradeProgress(PMageTower m)
	{
		return (float) (currentTimestamp - m.finishTimestamp + GetSpellUpgradeDuration(m));
	}

	static void SetFinishTimestamp(PMageTower m)
	{
		m.finishTimestamp = currentTimestamp + GetSpellUpgradeDuration(m);
	}
	
	/// <summary>
	/// Zero when there is no tower or nothing is queued.
	/// </summary>
	public static float GetSpellUpgradeTime(PMageTower m) // 0th scan
	{
		return m == null ? 0 
			: m.queuedUpgrade.Key == ID.None ? 0
			: (float) (m.finishTimestamp - currentTimestamp);
	}

	public static float GetSpellUpgradeDuration(PBuilding b)
	{
		return GetSpellUpgradeDuration(b as PMageTower);
	}
	
	/// <summary>
	/// The busy check reads the static mageTower. A non-busy tower gives 0, otherwise buildingTime
	/// is indexed by the spell's current level, times 60.
	/// </summary>
	public static float GetSpellUpgradeDuration(PMageTower m)
	{
		return mageTowerIsBusy ? Item.GetAll<CitySpellData>().Find(u => u.ID == (int) m.queuedUpgrade.Key).buildingTime[PPlayer.getLevel((int) m.queuedUpgrade.Key)] * 60 
			: 0;
	}

	/// <summary>
	/// The upgrade completes once the finish time has passed.
	/// </summary>
	public static void QueueScan(PMageTower t)
	{
		if(currentTimestamp > t.finishTimestamp)
		{
			CompleteSpellUpgrade();
		}
	}

	/// <summary>
	/// Queues the next level of a spell in the tower. It returns false at the maximum level.
	/// </summary>
	public bool Upgrade(CitySpellData ut)
	{
		// No more upgrades:
		if(PPlayer.getLevel(ut.ID) + 1 > ut.maxLevel)
		{
			return false;
		}
		
		// Key is the spell, and value is the target level. Set before SetFinishTimestamp, which
		// needs it.
		mageTower.queuedUpgrade = new KeyValuePair<ID, int>((ID) ut.ID, PPlayer.getLevel(ut.ID) + 1);

		SetFinishTimestamp(mageTower);
		// Attaches the scan without a removal first.
		onTick += mageTower.QueueScan;
		UpdateMageTowerProgress();
		
		return true;
	}

	/// <summary>
	/// Applies the spell level and resets the tower to idle with ID.None and timestamp 0.
	/// </summary>
	private static void SpellUpgradeLogic(PMageTower mt)
	{
		int spell = (int) mt.queuedUpgrade.Key;
		int level = mt.queuedUpgrade.Value;
		
		PPlayer.setLevel(spell, level);
		
		mt.queuedUpgrade = new KeyValuePair<ID, int>(ID.None, 0);
		mt.finishTimestamp = 0;
		
		int ofID = Item.GetAll<CitySpellData>().Find(csd => csd.ID == spell).spell.ID;
		
		TextGUI.instance.ShowMessage("gui_message_upgradecomplete_spell", TextGUI.Colors.Purple, Localization.Get(((ID)ofID).ToString()), level.ToString()); 
	}

	/// <summary>
	/// The spell ID is read before SpellUpgradeLogic clears the entry, then passed to
	/// onUnitUpgradeDone.
	/// </summary>
	public static void CompleteSpellUpgrade()
	{
		int spell = (int) mageTower.queuedUpgrade.Key;
		SpellUpgradeLogic(mageTower);
		onTick -= mageTower.QueueScan;

		// The same event as unit upgrades, carrying the spell ID.
		if(onUnitUpgradeDone != null)
		{
			onUnitUpgradeDone(spell);
		}
		UpdateMageTowerProgress();
	}

	/// <summary>
	/// Expects mageTower to be non-null. UpdateNotifications checks before calling.
	/// </summary>
	public static void UpdateMageTowerProgress()
	{
		// If is working on an upgrade:
		if(mageTower.queuedUpgrade.Key != ID.None)
		{
			FloatingGUI.instance.RefreshProductionProgress(mageTower);
			FloatingGUI.instance.HideBuildingNotification(mageTower);
		}
		else
		{
			FloatingGUI.instance.HideBuildingProductionProgress(mageTower);
			
			// Can some unit be upgraded?
			if(Player.spellSlots > Player.availableSpellsCount)
			{
				// An open spell slot outranks an available upgrade, so only one notification kind
				// shows at a time.
				FloatingGUI.instance.ShowBuildingNotification(mageTower, 0); // 0 is slot notification
			} else if(Player.canGradeSpells)
			{
				FloatingGUI.instance.ShowBuildingNotification(mageTower, 1); // 1 is upgrade notification
			} else
			{
				FloatingGUI.instance.HideBuildingNotification(mageTower);
			}
		}
	}

#endregion

#region BUILDINGS

	public static bool BuildingIsCurrentlyBusy(PBuilding building)
	{
		// Each `as` cast gives null for a different building type, and each getter returns 0 for
		// null, so only the matching timer counts. Construction upgrades are not checked here.
		return
		building != null &&
		(
		GetSpellUpgradeTime(building as PMageTower) > 0 ||
		GetUnitUpgradeTime(building as PLab) > 0 ||
		GetHeroRespawnTime(building as PHeroCamp) > 0 ||
		GetCurrentUnitTrainingTime(building) > 0
		);
	}
	
	// Auxiliary functions
	public static bool BuildingUpgradeIsAvailable(PBuilding building)
	{
		CityBuildingData cuData = building.data as CityBuildingData;
		// Upgradable while below the maximum level, when castleLevel meets levelReq for the
		// current level, and never for the portal. The castle is also capped at twice the unlocked
		// episode plus one. For example, episode 1 allows upgrades up to level 4.
		return
		building != null &&
		building.level < 	cuData.maxLevel &&
		cuData.levelReq[building.level] <= castleLevel &&
		cuData.ID != (int) ID.BuildingPortal &&
		(cuData.ID != (int) ID.Building_T1_Castle || building.level < ((Player.unlockedEpisode + 1) * 2));
	}
	
	// Auxiliary functions
	public static bool BuildingIsCurrentlyUpgrading(PBuilding building)
	{
		// Any non-zero upgradeTimestamp counts as upgrading, even one already past.
		return
		building != null &&
		building.upgradeTimestamp != 0;
	}
	
	// Auxiliary functions
	public static bool BuildingInConstruction(PBuilding b)
	{
		// True only while the finish time is still ahead.
		return b.upgradeTimestamp > currentTimestamp;
	}
	
	// Template function for event handler
	static void SetFinishTimestamp(PBuilding b)
	{
		// Sets the finish one second short of the full duration. For example, a 300-second upgrade
		// started at T ends at T + 299.
		b.upgradeTimestamp = currentTimestamp + GetBuildingUpgradeDuration(b) - 1;
	}
	
	public static float GetBuildingUpgradeDuration(PBuilding b)
	{
		// Indexed by the current level, so it gives the time to reach the next level, in minutes
		// times 60.
		return Item.GetAll<CityUnitData>().Find(u => u.ID == b.id).buildingTime[b.level] * 60f;
	}
	
	public static float GetBuildingUpgradeTime(PBuilding b)
	{
		// Zero when there is no building or no upgrade is running.
		return b == null || !BuildingIsCurrentlyUpgrading(b) ? 0
			: (float) (b.upgradeTimestamp - currentTimestamp);
	}
	
	public static float GetBuildingUpgradeProgress(PBuilding b)
	{
		// Seconds elapsed since the upgrade started, using the same duration as
		// SetFinishTimestamp.
		return (float) (currentTimestamp - b.upgradeTimestamp + GetBuildingUpgradeDuration(b));
	}
	
	public static bool UpgradeBuilding(PBuilding b)
	{
		
		// A zero-length upgrade completes at once, with no completion message, no scan and no
		// onBuildingUpgradeStarted.
		if(GetBuildingUpgradeDuration(b) == 0)
		{
			BuildingUpgradeLogic(b, true);
			return true;
		}
		
		// The timestamp is set before the scan attaches, so the first tick compares against the
		// new finish.
		SetFinishTimestamp(b);
		// Attached without a removal first.
		onTick += b.UpgradeBuildingScan;

		// i.e. if the building is being built for the first time
		if(b.level == 0) 
		{
			((CityBuilding) b.unit).OnConstructionStarted();
		} 
		// If the building is already built and 
		// is being upgraded to the next level
		else
		{
			((CityBuilding) b.unit).OnUpgradeStarted();
		}
		
		// Runs before the event, so a mine is stopped while it upgrades.
		UpdateBuilding(b);
		
		if(onBuildingUpgradeStarted != null)
		{
			onBuildingUpgradeStarted(b);
		}
		
		return true;
	}
	
	public static void UpgradeBuildingScan(PBuilding b)
	{
		// The bar refreshes on every tick, including the one that completes the upgrade.
		FloatingGUI.instance.RefreshBuildingProgress(b);
		if(currentTimestamp > b.upgradeTimestamp)
		{
			CompleteBuildingUpgrade(b);
		}
	}
	
	public static void CancelBuildingUpgrade(PBuilding b)
	{
		// Zero marks the building as not upgrading. Nothing is refunded here.
		b.upgradeTimestamp = 0;
		onTick -= b.UpgradeBuildingScan;
		FloatingGUI.instance.HideBuildingProgress(b);

		// Remove building
		var building = CityBuilding.buildingList.Find(e => e.pData == b);
		// A building cancelled while still at level 0 was never built, so it is removed entirely.
		if(b.level == 0)
		{
			FloatingGUI.instance.HideBuildingTitle();
			
			GUIManager.instance.CleanUp(building);
			
			b.Remove();
		}
		else
		{
		
			// An existing building keeps its level, and a mine resumes gathering in
			// UpdateBuilding.
			UpdateBuilding(b);
			((CityBuilding) b.unit).OnUpgradeCanceled();
			
			// The completion event also reports the cancel, so listeners refresh the same way.
			if(onBuildingUpgradeDone != null)
			{
				onBuildingUpgradeDone(b);
			}
		}
	}
	
	public static void CompleteBuildingUpgrade(PBuilding b, bool instantBuilding = false)
	{
		// The level rises and the timestamp resets before the GUI refresh that follows.
		BuildingUpgradeLogic(b, instantBuilding);
		onTick -= b.UpgradeBuildingScan;
		onTick -= b.UpgradeBuildingScan; // adding this as a double safeguard.
		
		CityBuilding unit = (CityBuilding) b.unit;
		FloatingGUI.instance.HideBuildingProgress(b);
		FloatingGUI.instance.RefreshBuildingTitle(unit);

		// The open menu and window refresh only when they show this building.
		if(GUIManager.instance.currentBuilding != null && GUIManager.instance.currentBuilding.pData != null
			&& GUIManager.instance.currentBuilding.pData.instanceID == b.instanceID)
		{
			GUIManager.instance.RefreshSelectMenuLabels();
			GUIManager.instance.RefreshCurrentWindow(b);
		}
		
		UpdateBuilding(b);

		
		if(onBuildingUpgradeDone != null)
		{
			onBuildingUpgradeDone(b);
		}
		
		// A finished upgrade can change which notifications apply.
		UpdateNotifications();
	}
	
	private static void BuildingUpgradeLogic(PBuilding b, bool instantBuilding = false)
	{
		// Upgrade building:
		if(b.unit && b.unit.gameObject)
		{
			// The level is raised through the unit when one exists with a game object, otherwise
			// on the data directly.
			b.unit.level ++;
		}
		else
		{
			b.level ++;
		}
		
		// A mine's gather clock restarts at the moment the upgrade ended. This must happen before
		// upgradeTimestamp is cleared below.
		if(b is PMine)
		{
			(b as PMine).finishTimestamp = b.upgradeTimestamp;
		}
		
		b.upgradeTimestamp = 0;
		
		CityBuilding cityBuilding = b.unit as CityBuilding;
		
		// Show message
		if(!instantBuilding)
		{
			TextGUI.instance.ShowMessage("gui_message_upgradecomplete_building", TextGUI.Colors.Purple, 
			Localization.Get((ID) (b.data as CityBuildingData).ID + "_name"), b.level.ToString()); 
		}
		
		// A store upgrade raises its resource's limit, so limits are recomputed and its displayed
		// amount refreshes.
		if(b is PStore)
		{
			RefreshResourceLimits();
			RefreshResourceAmount(((PStore)b).type, 0);
		}
		
		// Building upgrade complete:
		if(b.level == 1)
		{
			// The first level means construction has finished. Higher levels are upgrades.
			if(cityBuilding)
			{
				cityBuilding.OnConstructionFinished();
			}
		}
		// Building upgrade complete:
		else
		{
			if(cityBuilding)
			{
				cityBuilding.OnUpgradeFinished();
			}
		}
	}
	
	public static PBuilding GetCurrentBuilderTask()
	{
		// The first building with a non-zero upgradeTimestamp, or null when none is upgrading.
		return PItem.GetAll<PBuilding>().Find(BuildingIsCurrentlyUpgrading);
	}
	
#endregion

#region MINE
	/// <summary>
	/// A mine gathers only when it is not upgrading and is below capacity. Otherwise its scan is
	/// detached.
	/// </summary>
	private static void UpdateMine(PMine m)
	{
		if(m == null)
		{
			return;
		}

		// The notification refreshes either way, in the call below.
		if(m.upgradeTimestamp > currentTimestamp || m.resourceAmount >= m.currentCapacity)
		{
			instance.StopMining(m);
		}
		else
		{
			instance.StartMining(m);
		}

		UpdateMineNotification(m);
	}
	
	// Template function for event handler
	static void SetFinishTimestamp(PMine m)
	{
		// The next unit is due one gather period from now.
		m.finishTimestamp = currentTimestamp + m.gatherTime;
	}
	
	/// <summary>
	/// Each overdue tick adds one unit and schedules the next. A full mine detaches its scan. Level
	/// 0 mines never gather.
	/// </summary>
	public static void MineQueueScan(PMine mine)
	{
		if	(	currentTimestamp > mine.finishTimestamp && 
                mine.level > 0
            )
		{
			// Refreshed before the increment, so the badge lags one unit behind.
			UpdateMineNotification(mine);
			if(mine.resourceAmount < mine.currentCapacity)
			{
				// The next period starts from now, so missed ticks are not added here.
				// PreProduction handles offline time.
				SetFinishTimestamp(mine);
			    
			    ResourceMineLogic(mine);
			}
			else
			{
				// A full mine stops. ReceiveResources restarts it after collection.
				onTick -= mine.QueueScan;
			}
		}
	}
	
	private static void ResourceMineLogic(PMine m)
	{
		m.resourceAmount ++;
	}
	
	public static void UpdateMineNotification(PMine mine)
	{
		// The badge shows once the mine holds at least 2% of capacity. For example, capacity 500
		// needs 10.
		if(mine.resourceAmount >=  mine.currentCapacity * 0.02f)
		{
			FloatingGUI.instance.ShowBuildingNotification(mine);			
		}
		else
		{
			FloatingGUI.instance.HideBuildingNotification(mine);
		}
	}
	
	void StartMining(PMine mine)
	{
		// The gather timer restarts from now, and the scan attaches once.
		SetFinishTimestamp(mine);
		onTick -= mine.QueueScan;
		onTick += mine.QueueScan;
	}
	
	/// <summary>
	/// finishTimestamp 0 marks the mine as not gathering.
	/// </summary>
	void StopMining(PMine mine)
	{
		onTick -= mine.QueueScan;
		mine.finishTimestamp = 0;
	}

	/// <summary>
	/// Moves as much of the mine's stock as storage allows. A remainder stays in the mine with a
	/// warning. For example, a limit of 100 with 70 stored and 50 in the mine moves 30 and leaves
	/// 20.
	/// </summary>
	public static int ReceiveResources(PMine mine)
	{
		if(mine == null)
		{
			return 0;
		}

		// Update notification and re-start mining if needed:
		bool wasIdle = mine.resourceAmount >= mine.currentCapacity;
		
		// Try to collect resources:
		// The real amount of resources to receive
		int resourceToReceive = resourceLimits[mine.type] - GetResource(mine.type);

		// The amount that can be actually collected and does not get wasted:
		int actualReceivedResources = Mathf.Min(resourceToReceive, mine.resourceAmount);

		// Goes through SetResource, so stores and listeners update.
		SetResource(mine.type, GetResource(mine.type) + actualReceivedResources);
		// Only what was actually stored leaves the mine.
		mine.resourceAmount -= actualReceivedResources;
		
		// No storage space warning:
		if(mine.resourceAmount > 0)
		{
			// Shown whenever the mine still holds resources after collecting.
			TextGUI.instance.ShowMessage("gui_warning_nostoragespace", TextGUI.Colors.Red);
		}

		if(actualReceivedResources > 0)
		{
			Mine mineUnit = mine.unit as Mine;
			
			// Show amount in the bouncing text:
			FloatingGUI.instance.ShowNumber(actualReceivedResources, GUIManager.resourceColors[mine.type], mineUnit.centerPosition);
		}
		// Refreshed after collecting so the badge reflects what is left.
		UpdateMineNotification(mine);
		
		// If it wasn't idle, get it to work:
		if(wasIdle && actualReceivedResources > 0)
		{
			// A mine that was full had detached its scan, so freeing room restarts it.
			instance.StartMining(mine);
		}
		
		return actualReceivedResources;
	}
	
	public static void MinesOverflowCheck()
	{
		for(int i = 0; i < mines.Count; i++)
		{
			// Compares the mine's stock with the storage limit for its type, not with the mine's
			// own capacity.
			if(mines[i].resourceAmount >= resourceLimits[mines[i].type])
			{
				FloatingGUI.instance.ShowBuildingNotification(mines[i]);
			}
		}
	}
#endregion

#region STORE

	public static void RefreshResourceLimits()
	{
		// Base limit for the four basic resources before stores add theirs.
		int baseRes = 100;
		
		// The first call creates every key. Later calls reset only Wood, Stone, Iron and Gold, so
		// the other limits keep their values.
		if(resourceLimits.Count == 0)
		{
			resourceLimits.Add(ResourceType.None, 	baseRes);
			resourceLimits.Add(ResourceType.Wood, 	baseRes);
			resourceLimits.Add(ResourceType.Stone, 	baseRes);
			resourceLimits.Add(ResourceType.Iron, 	baseRes);
			resourceLimits.Add(ResourceType.Gold, 	baseRes);
			// The types set to int.MaxValue have no practical cap in SetResource.
			resourceLimits.Add(ResourceType.Gem, 	int.MaxValue);
			resourceLimits.Add(ResourceType.Token, 	int.MaxValue);
			resourceLimits.Add(ResourceType.RatingPvP, 	int.MaxValue);
			resourceLimits.Add(ResourceType.RatingTD, 	int.MaxValue);
			resourceLimits.Add(ResourceType.Essence, 	int.MaxValue);
			resourceLimits.Add(ResourceType.Shard, 	int.MaxValue);
		}
		else
		{
			resourceLimits[ResourceType.Wood]  = baseRes;
			resourceLimits[ResourceType.Stone] = baseRes;
			resourceLimits[ResourceType.Iron]  = baseRes;
			resourceLimits[ResourceType.Gold]  = baseRes;
		}
		
		
		// Built stores add their level's capacity. For example, one Wood store at level 2 with
		// capacity[1] = 500 gives a Wood limit of 600.
		foreach(PStore s in stores)
		{
			if(s.level == 0)
			{
				continue;
			}
			resourceLimits[s.type] += (s.data as StorageData).capacity[s.level-1];
		}
	
		// Resource bars pick up the new limits.
		GUIManager.instance.RefreshResourceBarsLimits();
	}
	
	/// <summary>
	/// Attached to onResourceChange in Awake, and also called directly after a store upgrade. It
	/// refreshes every store of the changed type.
	/// </summary>
	public static void RefreshResourceAmount(ResourceType rt, int value)
	{
		if(!GUIManager.inTown)
		{
			return;
		}

		foreach(PStore store in stores)
		{
			if(store.type == rt)
			{
				((Store)store.unit).RefreshGoodAmount();
			}
		}
	}
	
#endregion

	private static void UpdateBuilding(PBuilding building)
	{
		// Nothing refreshes outside town or for a building still at level 0.
		if(building.level == 0 || building == null || !GUIManager.inTown)
		{
			return;
		}
		
		GUIManager.instance.RefreshBuildingMenu();
		
		// Only mines need production restarted or stopped after an upgrade change.
		if(building is PMine)
		{
			UpdateMine(building as PMine);
		}
		
	}

	/// <summary>
	/// Reattaches the tick scan for every barrack, hero camp, lab, mage tower and building upgrade
	/// with pending work, refreshes the mines, then the notifications. Start, OnApplicationFocus
	/// and OnLevelWasLoaded call it.
	/// </summary>
	public static void InitialSetup()
	{
		for(int i=0;i<barracks.Count;i++)
		{
			if(barracks[i].queue.Count > 0)
			{
				onTick -= barracks[i].QueueScan; // <--- FIXES WHEN YOU GO TO CITY YOU HAVE TWO CALLING QUEUESCAN
				onTick += barracks[i].QueueScan;
			}
		}
		
		// Only camps with a respawn still marked are reattached.
		List<PHeroCamp> heroCamps = PItem.GetAll<PHeroCamp>();
		
		foreach(PHeroCamp hc in heroCamps)
		{
			if(hc.hero != null && hc.hero.respawnTimestamp > 0)
			{
				UpdateHeroRespawnProgress(hc);
				onTick -= hc.QueueScan;
				onTick += hc.QueueScan;
			}
		}
		
		// UpdateMine restarts or stops each mine and resets its gather timer from now.
		for(int i=0;i<mines.Count;i++)
		{
			UpdateMine(mines[i]);
		}
		
		// A finishTimestamp above zero means an upgrade is still queued, because completion resets
		// it to 0.
		if(labs != null && labs.finishTimestamp > 0)
		{
			onTick -= labs.QueueScan;
			onTick += labs.QueueScan;
		}
		if(mageTower != null && mageTower.finishTimestamp > 0)
		{
			onTick -= mageTower.QueueScan;
			onTick += mageTower.QueueScan;
		}

		// Building upgrading?
		List<PBuilding> buildings = PItem.GetAll<PBuilding>();
		// Any building with a non-zero upgradeTimestamp resumes its upgrade scan.
		for(int i=0;i<buildings.Count;i++)
		{
			if(buildings[i].upgradeTimestamp > 0)
			{
				onTick -= buildings[i].UpgradeBuildingScan;
				onTick += buildings[i].UpgradeBuildingScan;
			}
		}
		// Notification refresh comes last so it sees the reattached state.
		UpdateNotifications();
	}
	
	/// <summary>
	/// Refreshes every building notification. Barracks, mines, labs, the mage tower and stores use
	/// their own rules further down, and the rest are handled in the loop.
	/// </summary>
	private static void UpdateNotifications() {
		// no update if city tutorial is not complete
		if(!Player.cityTutorialComplete) { return; }

		bool isNothingBeingBuild = (Production.GetCurrentBuilderTask() == null);
		// Exact runtime types are compared, so a subclass of these types is not excluded.
		System.Type[] exclude = {typeof(PBarrack), typeof(PMine), typeof(PLab), typeof(PMageTower), typeof(PStore)};

		// check for building notifications, skipping alredy managed buildings
		List<PBuilding> buildings = PItem.GetAll<PBuilding>().FindAll(b => System.Array.IndexOf(exclude, b.GetType()) < 0 &&
		                                                               b.data.getID() != (int) ID.CityWall);

		for(int i=0;i<buildings.Count;i++)
		{
			// The portal shows a notification when Player.TDAvaliable is true.
			if(buildings[i].data.getID() == (int) ID.BuildingPortal && Player.TDAvaliable)
			{
				FloatingGUI.instance.ShowBuildingNotification(buildings[i]);
			} else
			{
				// The TD portal shows one when Player.getMapTD() is zero or more, and every other
				// building is hidden.
				if(buildings[i].data.getID() == (int) ID.Building_T1_TDPortal && Player.getMapTD() >= 0) 
				{
				FloatingGUI.instance.ShowBuildingNotification(buildings[i]);
				} else
				{
				FloatingGUI.instance.HideBuildingNotification(buildings[i]);
				}
				
			}
		}
		
		// UpdateBarrackProgress may also pop an overdue unit while it refreshes.
		for(int i=0;i<barracks.Count;i++)
		{
			UpdateBarrackProgress(barracks[i]);
		}
		
		for(int i=0;i<mines.Count;i++)
		{
			UpdateMineNotification(mines[i]);
		}
		
		if(labs != null)
		{
			UpdateLabProgress();
		}
		
		if(mageTower != null)
		{
			UpdateMageTowerProgress();
		}
		
		// Store warnings refresh only for the four basic resources.
		FloatingGUI.instance.SetStoreWarnings(ResourceType.Gold);
		FloatingGUI.instance.SetStoreWarnings(ResourceType.Wood);
		FloatingGUI.instance.SetStoreWarnings(ResourceType.Stone);
		FloatingGUI.instance.SetStoreWarnings(ResourceType.Iron);
	}
	
	/// <summary>
	/// Catches up all production that came due while the game was closed. The order is buildings,
	/// barracks, mines, lab, mage tower, then hero camps.
	/// </summary>
	void PreProduction()
	{
		// Overdue upgrades finish first, so a mine that finished upgrading gets its gather clock
		// set before mining catches up.
		List<PBuilding> buildings = PItem.GetAll<PBuilding>();
		for(int i=0;i<buildings.Count;i++)
		{
			BuildingPreProduction(buildings[i]);
		}
		
		for(int i=0;i<barracks.Count;i++)
		{
			BarrackPreProduction(barracks[i]);
		}
		
		for(int i=0;i<mines.Count;i++)
		{
			MinePreProduction(mines[i]);
		}

		// Both helpers accept null, so a city without a lab or tower passes through.
		LabPreProduction(labs);
		
		MageTowerPreProduction(mageTower);
		
		List<PHeroCamp> heroCamps = PItem.GetAll<PHeroCamp>();
		for(int i=0;i<heroCamps.Count;i++)
		{
			HeroCampPreProduction(heroCamps[i]);	
		}
	}
	
	void BuildingPreProduction(PBuilding b)
	{
		// Zero means the building is not upgrading.
		if(b == null || b.upgradeTimestamp == 0)
		{
			return;
		}
		
		// Spent too much time off the game?
		if(b.upgradeTimestamp < currentTimestamp)
		{
			// Completing here raises the usual events and refreshes the GUI.
			CompleteBuildingUpgrade(b, false);
		}
	}
	
	static void BarrackPreProduction(PBarrack b)
	{
		
		if(b == null || b.queue.Count == 0 || b.finishTimestamp == 0) // <- Zero check to prevent massive spam!!
		{
			return;
		}
		
		// Pops every unit whose time has passed. Each next unit starts when the previous one
		// finished, not at now.
		while(b.queue.Count > 0 && b.finishTimestamp < currentTimestamp)
		{
			UnitTrainingLogic(b);
			// Adds the new head's training time. After the last unit this adds 0 and the loop ends
			// on the empty queue.
			b.finishTimestamp += GetCurrentUnitTrainingTime(b);
		}
		
		// Restarts the timer for the remaining head, or detaches when the queue is empty.
		BarrackQueueScan(b);
		UpdateBarrackProgress(b);
	}
	
	/// <summary>
	/// Skipped while the mine is upgrading. Upgrade completion in BuildingPreProduction resets its
	/// gather clock first.
	/// </summary>
	static void MinePreProduction(PMine m)
	{
		if(m == null || m.upgradeTimestamp > currentTimestamp)
		{
			return;
		}
		
		// Adds one unit per full gather period up to capacity. For example, a period of 10 with
		// the finish 35 seconds past adds 4 units and leaves the next finish 5 seconds ahead.
		while(m.resourceAmount < m.currentCapacity && m.finishTimestamp < currentTimestamp)
		{
			ResourceMineLogic(m);
			// Advances from the previous finish, so offline periods are counted exactly.
			m.finishTimestamp += m.gatherTime;
		}
	}
	
	static void HeroCampPreProduction(PHeroCamp hc)
	{
		// Only a respawn that has already passed is completed here. One still running is left to
		// InitialSetup.
		if(hc == null || hc.hero == null || hc.hero.respawnTimestamp <= 0 || hc.hero.respawnTimestamp > currentTimestamp)
		{
			return;
		}
		
		QueueScan(hc);
	}
	
	static void LabPreProduction(PLab l)
	{
		if(l == null || l.finishTimestamp == 0)
		{
			return;
		}
		
		// Spent too much time off the game?
		if(l.finishTimestamp < currentTimestamp)
		{
			// Applies the overdue upgrade without raising onUnitUpgradeDone. The reset timestamp
			// keeps InitialSetup from reattaching the scan.
			UnitUpgradeLogic(l);
		}
	}
	
	static void MageTowerPreProduction(PMageTower mt)
	{
		if(mt == null || mt.finishTimestamp == 0)
		{
			return;
		}
		
		// Spent too much time off the game?
		if(mt.finishTimestamp < currentTimestamp)
		{
			// Applies the overdue spell upgrade the same way, without raising onUnitUpgradeDone.
			SpellUpgradeLogic(mt);
		}
	}
#region EVENTHANDLER-DECLARATIONS
	/// <summary>
	/// Signatures for the static events above and for the payment callbacks.
	/// </summary>
	public delegate void EventHandler();
	public delegate void IntEventHandler(int value);
	public delegate void BarrackEventHandler(PBarrack barrack, CityMeleeData type); //based on CityMeleeData and no on UnitType which repr. only melees.
	public delegate void ResourceChangeEventHandler(ResourceType type, int newValue);
	public delegate void BuildingEventHandler(PBuilding building);
#endregion
}
