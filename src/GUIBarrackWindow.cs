/*
 * Runs the barrack window for the building in Window.currentBuilding: a list of every unit type
 * with its stationed count, used to order or dismiss units, and a list of the units queued for
 * training. Show subscribes to Production's onUnitPop and onTick events and Hide removes both, so
 * the window refreshes itself while open. An order goes OrderUnit, then OrderUnitRefresh, then
 * Production.PayForUnits, which calls back OrderUnitConfirm or OrderUnitCancel; pendingUnit
 * carries the chosen unit across these steps and into the dismiss popup. Finishing the whole queue
 * re-runs the payment window on every tick until it is confirmed or cancelled. Prev and next cycle
 * through Production.barracks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIBarrackWindow : Window 
{
	public static GUIBarrackWindow instance;
	
	/// <summary>
	/// Open state of the training panel; RefreshUnitsQueue opens it whenever the queue holds at
	/// least one stack.
	/// </summary>
	[SerializeField] public UIToggle trainingMenuToggle;
	
	#region Inspector Variables
	[SerializeField] UILabel 
		recruitsCapacityLabel,
		totalWaitLabel, 
		recruitsFinishButtonLabel;
	
	//Scrollbars
	[SerializeField] UIScrollView aUnitsScrollView, tUnitsScrollView;
	
	//Troops unit Lists
	[SerializeField] public GUIItemList aUnitIcons, tUnitIcons;
	
	[SerializeField] UIPanel trainingUnitsPanel;
	
	//Tabs
	[SerializeField] UI2DSprite barrackIcon;
	#endregion
	
	#region Private Vars
	/// <summary>
	/// Room used, summed as amount times hireRoom; RefreshAvailableUnits resets and fills it and
	/// RefreshUnitsQueue adds to it, but RefreshLabels overwrites it with
	/// Production.GetBarrackUnitAmount before it is displayed.
	/// </summary>
	int
		cachedBarrackUnitsCount;
	
	CityMeleeData 
	    pendingUnit; //Unit that has been selected by the player to order or cancel

	#endregion
	
	void Awake()
	{
		instance = this;

        // Both icon lists hold five icons before the window is first filled.
        aUnitIcons.RefreshList(5);
        tUnitIcons.RefreshList(5);
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	#region Recruits PopUp
	public void RefreshRecruitsTotalWaitingLabel()
	{
        if (Window.currentBuilding == null) return;

        // Total remaining training time of the whole queue, in seconds.
        float totalWaitDuration = Production.GetTotalTrainingTime(Window.currentBuilding.pData as PBarrack);
		
		//Time is seconds
		instance.totalWaitLabel.text = GUIManager.BuildTimeLeftLabel(0, totalWaitDuration);
		
		recruitsFinishButtonLabel.Localize();
		// The localized text gets the literal token "{re}" as its first argument and the gem price
		// for the full remaining time as its second.
		recruitsFinishButtonLabel.text = string.Format(
			recruitsFinishButtonLabel.text, 
			"{re}",
			Production.GetTimeGemPrice(totalWaitDuration));
	}
	#endregion
	
	
	#region Protected Methods
	
	/// <summary>
	/// Every item in the list is cast to UnitIcon, so the list must hold only UnitIcons; each icon
	/// for the given unit type is pumped, not only the first.
	/// </summary>
	public static void PumpButton (GUIItemList list, CityMeleeData ut)
	{
		foreach(GUIItem item in list.list)
		{
			UnitIcon unitIcon = item as UnitIcon;
			if(unitIcon.ut == ut) unitIcon.Pump();
		}
	}
	
	public void OrderUnit(CityMeleeData ut)
	{
		pendingUnit = ut;
		
		PBarrack pData = Window.currentBuilding.pData as PBarrack;
		
		// Free room divided by the room one unit needs, rounded down; capacity 20, 14 used and
		// hireRoom 4 give 6 / 4, so max is 1.
		int max = Mathf.FloorToInt((Production.GetBarrackCapacity(pData) - Production.GetBarrackUnitAmount(pData)) / (ut.data as MeleeData).hireRoom);		
		
		// With room for at least one unit the payment popup opens at an amount of 1; otherwise a
		// red warning is shown.
		if(max > 0) OrderUnitRefresh(1);
		else TextGUI.instance.ShowMessage("gui_warning_nobarrackcapacity", TextGUI.Colors.Red);
	}
	
	public void OrderUnitRefresh(int newAmount = 1)
	{
		PBarrack pData = Window.currentBuilding.pData as PBarrack;
			
		// Recomputes the same limit from pendingUnit, so this can be called again with another
		// amount after OrderUnit has set the unit.
		int max = Mathf.FloorToInt((Production.GetBarrackCapacity(pData) - Production.GetBarrackUnitAmount(pData)) / (pendingUnit.data as MeleeData).hireRoom);
		
		Production.instance.PayForUnits(OrderUnitConfirm, OrderUnitCancel, max, pendingUnit, newAmount);
	}
	
	void OrderUnitConfirm(int amount)
	{
		CityMeleeData ut = pendingUnit;
		PBarrack bData = Window.currentBuilding.pData as PBarrack;
		
		// A negative amount queues one new unit through OrderUnit; any other amount goes to
		// AddUnits with that count, and the queue list is not rebuilt on that path.
		if(amount < 0) //If this is a new units
		{
			Production.instance.OrderUnit(bData, ut); //only adds one single soldier
			RefreshUnitsQueue();
		}
		else
			Production.instance.AddUnits(bData, ut, amount);
		
		RefreshAvailableUnits();
		RefreshLabels();
		PumpButton(tUnitIcons, ut);
	}
	
	void OrderUnitCancel(){
		pendingUnit = null;
	}
    
    public void UnitDismiss(CityMeleeData ut)
    {
        pendingUnit = ut;
        // Find returns null when no stack matches, but the dismiss handler is only wired to icons
        // whose amount is above zero.
        int amount = (Window.currentBuilding as Barrack).pData.units.Find(u => u.id == ut.ID).amount;
        PopupGUI.instance.ShowUnitDismissRange( 
            ut,
            UnitDismissConfirm,
            amount,
            null);
        
    }

    void UnitDismissConfirm(int amount)
    {
        PUnitStack stack =(Window.currentBuilding as Barrack).pData.units.Find(u => u.id == pendingUnit.ID);

        // Dismissing the whole stack, say 5 of 5, leaves 0, so the stack is removed and no empty
        // stacks remain in the list.
        stack.amount -= amount;
        if (stack.amount < 1)
            (Window.currentBuilding as Barrack).pData.units.Remove(stack);

        RefreshAvailableUnits();
        RefreshUnitsQueue();
        RefreshLabels();
        (Window.currentBuilding as Barrack).Repopulate();
        Production.UpdateBarrackProgress(Window.currentBuilding.pData as PBarrack);
    }
	
	public void CancelUnit(CityMeleeData ut)
	{
		PBarrack bData = Window.currentBuilding.pData as PBarrack;
		
		// Refunds the unit's hire price for its current level into slot 3 of the five-entry amount
		// array; level 1 reads hirePrice[0], so the level must be at least 1.
		Production.AddToPlayer(new int[]{0, 0, 0, ut.hirePrice[PPlayer.getLevel(ut.ID)-1], 0});
		Production.instance.CancelUnit(bData, ut);
		
		RefreshAvailableUnits();
		RefreshUnitsQueue();
		RefreshLabels();
	}
	
	public void Show()
	{
		base.Show();
		
		// Removing before adding keeps a single subscription however many times Show runs.
		Production.onUnitPop -= UnitsChangedRefresh;
		Production.onUnitPop += UnitsChangedRefresh;
		Production.onTick -= RefreshRecruitsTotalWaitingLabel;
		Production.onTick += RefreshRecruitsTotalWaitingLabel;
		

		// Prev and next cycle barracks, and close calls Hide.
		GUIManager.scrollMenu.Show(false, true, false, true,  ShowPrevBarrack, ShowNextBarrack, Hide, null);
		
		barrackIcon.sprite2D = GUIManager.instance.barracksButtons[(Window.currentBuilding as Barrack).index]; //Set barrack icon on tab
		
		RefreshAvailableUnits();
		// RefreshLabels runs after both lists so its unit count overwrites the one they
		// accumulate.
		tUnitsScrollView.SetDragAmount(0,0,false); //Drag Scrollbar to its initial position (top left)
		RefreshUnitsQueue();
		RefreshLabels();
		RefreshRecruitsTotalWaitingLabel();
	}
	
	public override void Hide()
	{
		base.Hide();
        trainingMenuToggle.value = false;
		Production.onUnitPop -= UnitsChangedRefresh;
		Production.onTick -= RefreshRecruitsTotalWaitingLabel;
	}
	
	void UnitsChangedRefresh(PBarrack barrack, CityMeleeData ut)
	{
		// Only units popping out of the barrack on screen cause a refresh.
		if(barrack == Window.currentBuilding.pData as PBarrack)
		{
			// When the queue empties while the finish-now payment popup is open, the popup is
			// closed and its per-tick re-pricing stops.
			if(barrack.queue.Count == 0 && PopupGUI.instance.finishNowIsPending)
			{
				PopupGUI.instance.HidePopup();
				Production.onTick -= RefreshPayWindow;
			}
			RefreshAvailableUnits();
			RefreshUnitsQueue();
			RefreshLabels();
			PumpButton(aUnitIcons, ut);
		}
	}
	
	void RefreshAvailableUnits()
	{
		PBarrack bData = Window.currentBuilding.pData as PBarrack;
		
		//Units available - visibile icons
		List<CityMeleeData> allUnits = Item.GetAll<CityMeleeData>();
		int totalUnits = allUnits.Count;
		
		// One icon per unit type, filled in allUnits order, with u_inc as the shared index.
		aUnitIcons.RefreshList(totalUnits);
		aUnitsScrollView.SetDragAmount(0,0,false); //Drag Scrollbar to its initial position (top left)

		int u_inc = 0; //u_increment
		
		cachedBarrackUnitsCount = 0;

		foreach(CityMeleeData ud in allUnits)
		{
			PUnitStack pUnit = bData.units.Find((PUnitStack u) => u.id == ud.ID);
			
			int amount = pUnit != null ? pUnit.amount : 0;
			bool progress = Player.checkProgress(ud.appear);
			(aUnitIcons.list[u_inc] as UnitIcon).SetUnitIcon (u_inc, amount, ud.activIcon, ud, OrderUnit, UnitInfo, true, progress, null, false, amount > 0 ? new UnitIcon.EventHandler(UnitDismiss) : null);
			cachedBarrackUnitsCount += amount * (ud.data as MeleeData).hireRoom;
			u_inc ++;
		}
	}

	public void RefreshUnitsQueue()
	{
		
		PBarrack bData = Window.currentBuilding.pData as PBarrack;
		
		//Training units
		
		if (!trainingUnitsPanel.gameObject.activeInHierarchy)
		    trainingMenuToggle.value = false;
		
		int units_in_queue = bData.queue.Count; 
		
		// Remembers whether the panel was closed before this refresh, so the animation plays only
		// on the change from closed to open.
		bool anim = !(trainingMenuToggle.value); //the training panel was closed
		tUnitIcons.RefreshList(units_in_queue);
		int u_inc = 0; //u_increment
		foreach(PUnitStack unit in bData.queue)
		{	
			TrainingUnitIcon trainingUIcon = tUnitIcons.list[u_inc] as TrainingUnitIcon;
			
			// Each queued id must match a CityMeleeData entry, or the lookups below throw.
			CityMeleeData ut = Item.GetAll<CityMeleeData>().Find(u => u.ID == unit.id);
			trainingUIcon.SetUnitIcon (u_inc, unit.amount, ut.activIcon, ut, null, null, false, true, "+{0}");
			// Only the head of the queue gets a progress bar, set a frame later by
			// SubscribeRoutine.
			if(u_inc == 0) StartCoroutine(SubscribeRoutine(trainingUIcon));
            cachedBarrackUnitsCount += unit.amount * (ut.data as MeleeData).hireRoom;
			u_inc ++;
		}
		
		trainingMenuToggle.value = (units_in_queue != 0); //if there is at least a unit in queue, show the trainning panel
		if (anim && trainingMenuToggle.value)
			trainingUnitsPanel.animation.Play();
		
	}
	
	IEnumerator SubscribeRoutine(TrainingUnitIcon tui)
	{
		yield return new WaitForEndOfFrame(); //The UIGrid needs time to reposition itself after adding the icons
		tui.SetProgressBar(Window.currentBuilding.pData as PBarrack);
	}

	
	public void ShowNextBarrack()
	{
		
		// FindIndex gives -1 when the current building is not in the list, so the search starts at
		// index 0.
		int buildingIndex = Production.barracks.FindIndex((PBarrack b) => b.unit == Window.currentBuilding) + 1;
		
		if(buildingIndex >= Production.barracks.Count) 
			buildingIndex = 0;
		

		// An unbuilt barrack, level 0, is made current and the search recurses past it, but only
		// while availableBarracksAmount is above zero; otherwise nothing changes.
		if (Production.barracks[buildingIndex].level == 0)
		{
			if(Production.availableBarracksAmount > 0)
			{
				GUIManager.instance.currentBuilding = Production.barracks[buildingIndex].unit as CityBuilding;
				ShowNextBarrack();
			}
		} else
		{
			GUIManager.instance.SelectBuilding(Production.barracks[buildingIndex].unit as CityBuilding, false);
		}
		
	}
	
	public void ShowPrevBarrack()
	{
		
		// From index 0 this gives -1 and wraps to the last barrack; a missing building gives -2
		// and also wraps to the last.
		int buildingIndex = Production.barracks.FindIndex((PBarrack b) => b.unit == Window.currentBuilding) - 1;
		
		if(buildingIndex < 0) 
			buildingIndex = Production.barracks.Count -1;
		
		
		if (Production.barracks[buildingIndex].level == 0)
		{
			if(Production.availableBarracksAmount > 0)
			{
				GUIManager.instance.currentBuilding = Production.barracks[buildingIndex].unit as CityBuilding;
				ShowPrevBarrack();
			}
		} else
		{
			GUIManager.instance.SelectBuilding(Production.barracks[buildingIndex].unit as CityBuilding, false);
		}
		
	}
	
	public override void RefreshLabels()
	{	
		// The Unity object check is false both for null and for a destroyed building.
		if(!Window.currentBuilding) return;
		
		int barrackCapacity = Production.GetBarrackCapacity(Window.currentBuilding.pData as PBarrack);
		cachedBarrackUnitsCount = Production.GetBarrackUnitAmount(Window.currentBuilding.pData as PBarrack);
		// Prev and next appear only when more than one barrack is available.
		GUIManager.scrollMenu.ShowPrevNext(Production.availableBarracksAmount > 1);
		
		
		GUIManager.scrollMenu.titleLabel.localize.key = "gui_barrack_title_label";
		GUIManager.scrollMenu.titleLabel.Localize();
		// Fills the title's {0} with the one-based barrack number, so index 0 shows 1.
		GUIManager.scrollMenu.AddTitleData((Window.currentBuilding as Barrack).index + 1);
		
		recruitsCapacityLabel.Localize();
		recruitsCapacityLabel.text = string.Format(
			recruitsCapacityLabel.text, 
			cachedBarrackUnitsCount, 
			barrackCapacity);
		
	}
	
	public void CompleteQueue()
	{	
		RefreshPayWindow();
		// Re-running the payment window on every tick keeps its price matched to the shrinking
		// remaining time; CompleteQueueConfirm, CompleteQueueCancel and UnitsChangedRefresh remove
		// the subscription.
		Production.onTick += RefreshPayWindow;
	}
	
	void RefreshPayWindow()
	{
		float totalWaitDuration = Production.GetTotalTrainingTime(Window.currentBuilding.pData as PBarrack);
		
		Production.instance.Pay(
			totalWaitDuration, 
			CompleteQueueConfirm,
			CompleteQueueCancel,
			false
			);
	}
	
	void CompleteQueueConfirm()
	{	
		PBarrack bData = Window.currentBuilding.pData as PBarrack;
		
		// Completes the queue by barrack index and then refreshes lists and labels before the
		// per-tick re-pricing stops.
		Production.instance.CompleteAllQueues((Window.currentBuilding as Barrack).index);		
		RefreshAvailableUnits();
		RefreshUnitsQueue();
		RefreshLabels();
		
		Production.onTick -= RefreshPayWindow;
	}
	
	void CompleteQueueCancel()
	{
		Production.onTick -= RefreshPayWindow;
	}
	
	public void UnitInfo(CityMeleeData cityMeleeData)
	{	
		// Closes the training panel before the info window opens.
		trainingMenuToggle.value = false;
		GUIInfoWindow.instance.returnFunc = Show; 
		GUIInfoWindow.instance.Show(cityMeleeData);
	}
	
	#endregion
}
