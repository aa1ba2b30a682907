/*
 * Shows the player's artifact bag as a grid of inventory slots and lets one slot be dragged onto
 * another to swap their artifacts, or right-clicked to open the artifact info window. Show sets up
 * the shared ScrollMenu with Hide as its close callback and then rebuilds everything through
 * RefreshLabels. Drag state lives only in currentDrag: OnDragStart records the slot and hides it,
 * OnDrop swaps the two bag entries and rebuilds the grid, and OnDragEnd and Hide both go through
 * CancelDrag, which puts the hidden slot back.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIArtshopWindow : Window 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; a second window's Awake would overwrite it.
	/// </summary>
	public static GUIArtshopWindow instance;
 
    #region Inspector variables
	[SerializeField] InventorySlot destructionSlot;
	[SerializeField] GUIItemList inventorySlotList;
	[SerializeField] UI2DSprite[] resourcesIcons, craftResourcesIcons, premiumCraftResourcesIcons, altarCoreSprites;
	[SerializeField] UILabel[] resourcesLabels, craftResourcesLabels, premiumCraftResourcesLabels;
	[SerializeField] UIGrid resourcesGrid, craftResourcesGrid, premiumCraftResourcesGrid;
	[SerializeField] UISlider leftPillarSlider, rightPillarSlider;
	[SerializeField] UILabel craftProbabilityLabel, premiumCraftProbabilityLabel;
	/// <summary>
	/// Slot whose artifact is under the cursor, or null when no drag is running; only OnDragStart
	/// sets it, and OnDrop and CancelDrag clear it.
	/// </summary>
	private DraggableGUIItem currentDrag;
	
	//altar pillar nodes
	[SerializeField] List<AltarPillarNode> pillarNodes = new List<AltarPillarNode>();
	#endregion
	
	
	#region Native Unity Methods
	void Awake()
    {
		instance = this;
    }
	
	void OnDestroy()
	{
		instance = null;
	}
	
	#endregion
	
	#region Public Methods
	public void Craft()
	{
		print("Craft");
	}
	
	public void PremiumCraft()
	{
		print("PremiumCraft");
	}
	
	public void Destroy()
	{
		print("Destroy");
	}
	#endregion
	
	#region Protected Methods
	
	public override void RefreshLabels()
	{	
		int cityLevel = 1;
		
		ScrollMenu.instance.titleLabel.localize.key = "gui_artshop_title";
		ScrollMenu.instance.titleLabel.Localize();
		// Formatting runs after Localize because it fills the {0} of the text that Localize just
		// produced.
		ScrollMenu.instance.titleLabel.text = string.Format(ScrollMenu.instance.titleLabel.text, cityLevel);
		
		Bag bag = PPlayer.bag;
		
		int artAmmount = bag.art.Length; 
		// Sizes the slot list to bag.art so that slot i always shows bag.art[i].
		inventorySlotList.RefreshList(artAmmount);
		
		List<ArtData> allArts =  Item.GetAll <ArtData>();
		
		for(int i = 0; i < artAmmount; i++)
		{	
			InventorySlot inventorySlot = inventorySlotList[i] as InventorySlot;
			if(bag.art[i] != null)
			{
				inventorySlot.Set(i, OnDragStart, OnDragEnd, OnDrop);
				
				// Every artifact id in the bag must match an ArtData, and its level must be a
				// valid index into that data's icon array, or the next line throws.
				ArtData artData = allArts.Find((ArtData a) => a.ID == bag.art[i].id);
				inventorySlot.Set(artData.icon[bag.art[i].level], bag.art[i].level, bag, ArtifactInfo);
			}
			else
			{
				// An empty slot gets no drag-start handler, so it cannot be picked up, but it
				// still accepts drops, which is how an artifact moves into a free slot.
				inventorySlot.Set(i, null, OnDragEnd, OnDrop);
				inventorySlot.Set(null, 0, bag, null);
			}
		}
		
		//show pillars
		for(int i = 0; i < pillarNodes.Count; i++)
		{
			pillarNodes[i].Set(i < 5);
		}
		
		leftPillarSlider.value = 0.5f;
		rightPillarSlider.value = 0.75f;
		
		craftProbabilityLabel.text = string.Format(Localization.Get("gui_artshop_probability"),-1);
		premiumCraftProbabilityLabel.text = string.Format(Localization.Get("gui_artshop_probability"),15);
		
		
		GUIManager.BuildResourceList(new int[]{0,0,0,0,5,5,5,5}, resourcesIcons, resourcesLabels, resourcesGrid);
		GUIManager.BuildResourceList(new int[]{0,0,0,0,0,5,5}, craftResourcesIcons, craftResourcesLabels, craftResourcesGrid);
		GUIManager.BuildResourceList(new int[]{0,0,0,0,0,5,5}, premiumCraftResourcesIcons, premiumCraftResourcesLabels, premiumCraftResourcesGrid);
		
	}
	
	public override void Show()
	{
		base.Show();
		// No prev/next or return buttons, close and title shown, and closing the menu calls this
		// window's Hide.
		ScrollMenu.instance.Show(false, true, false, true, null, null, Hide, null);
		RefreshLabels();
	}
	
	public override void Hide()
	{
		base.Hide();
		
		// Restores the cursor and any slot hidden by an unfinished drag.
		CancelDrag();
	}
	
	//When user right clicks an artifact the information of the artifact is shown
	public void ArtifactInfo(DraggableGUIItem d)
	{	
		InventorySlot itemInfo = d as InventorySlot;
		// Right-clicking an empty slot does nothing.
		if(itemInfo.bag.art[itemInfo.index] == null) return;
		GUIInfoWindow.instance.returnFunc = Show; 
		GUIInfoWindow.instance.Show(itemInfo.bag.art[itemInfo.index]);
	}
	
	//Shows a new sprite for the cursor icon
	public void OnDragStart(DraggableGUIItem d)
	{
		if(d == null) return;
		InventorySlot fromInfo = d as InventorySlot;
		// The cursor takes the slot's sprite while the slot itself is hidden, so the artifact
		// appears to leave its place.
		UICursor.Set(fromInfo.icon.sprite2D);
		fromInfo.Hide();
		currentDrag = d;
	}
	
	//When the user cancels dragging an artifact, the Drag is cancelled
	public void OnDragEnd(DraggableGUIItem d)
	{
		CancelDrag();
	}
	
	public void  OnDrop(DraggableGUIItem d)
	{
		// A drop with no running drag, such as one begun on an empty slot, only resets the cursor.
		if(d == null || currentDrag == null)
		{
			CancelDrag(); 
			return;
		}
			
		InventorySlot fromInfo = currentDrag as InventorySlot;
		InventorySlot toInfo = d as InventorySlot;

		//Switch the artifacts
		PArt swapArt = toInfo.bag.art[toInfo.index];
		// The swap also works when either entry is null; dropping onto an empty slot leaves the
		// source empty, and dropping onto the same slot changes nothing.
		toInfo.bag.art[toInfo.index] = fromInfo.bag.art[fromInfo.index];
		fromInfo.bag.art[fromInfo.index] = swapArt;

		RefreshLabels();

		currentDrag = null;
		UICursor.Set(null);
	
	}
	
	void CancelDrag()
	{
		// The slot is read before currentDrag is cleared; the Unity object check below is false
		// both for null and for a destroyed slot.
		InventorySlot fromInfo = currentDrag as InventorySlot;
		currentDrag = null;
		UICursor.Set(null);
		if(fromInfo)
		{
			fromInfo.Show();
		}
	}
	#endregion
}
