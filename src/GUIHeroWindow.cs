/*
 * Shows one hero's window: the player's shared bag of artifacts as an inventory grid, the hero's
 * own equipment slots (some locked by level), and the hero's stat bars and values. Dragging an
 * artifact stores the source slot in currentDrag. Dropping it on another slot swaps the two bag
 * entries and redraws everything through RefreshLabels. Show(PUnit) must set hero before the base
 * Show runs, because RefreshLabels reads hero at once. The previous and next buttons cycle through
 * hero camps and wrap at either end.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIHeroWindow : Window 
{
	public static GUIHeroWindow instance;

	[SerializeField] UI2DSprite heroIcon;
	[SerializeField] UITweener iconTweener;
	[SerializeField] List<EquipmentSlot> slots = new List<EquipmentSlot>();

	[SerializeField] GUIItemList descriptionList;
	[SerializeField] GUIItemList statsList;
	[SerializeField] UILabel levelLabel;
	[SerializeField] Sprite[] bannersSprites;
	[SerializeField] UI2DSprite[] banners;
	[SerializeField] GUIItemList inventorySlotList;
	PHero hero;

	DraggableGUIItem currentDrag;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	public override void RefreshLabels()
	{
		HeroData d = hero.data as HeroData;
		MeleeData unit = d.data as MeleeData;

		Bag bag = PPlayer.bag;
		int maxSlots = bag.art.Length;
		inventorySlotList.RefreshList(maxSlots);
		List<ArtData> all = Item.GetAll<ArtData>();
		for(int i=0; i<maxSlots; i++)
		{
			InventorySlot slot = (inventorySlotList[i]) as InventorySlot;
			if(bag.art[i] != null)
			{
				// Occupied slots get a drag-start callback. Empty slots get null for it, so they
				// can only receive drops.
				slot.Set(i, OnDragStart, OnDragEnd, OnDrop);
				ArtData data = all.Find(a => a.ID == bag.art[i].id);
				// The artifact's level is both the index into its icon array and the level shown
				// on the slot.
				slot.Set(data.icon[bag.art[i].level], bag.art[i].level, bag, ArtifactInfo);
			}
			else
			{
				slot.Set(i, null, OnDragEnd, OnDrop);
				slot.Set(null, 0, bag, null);
			}
		}
		
		bag = hero.bag;
		for(int i=0; i<slots.Count; i++)
		{
			// numArtSlots, indexed by level-1, holds how many slots are open at that level. At
			// level 3 with numArtSlots[2] = 2, slots 0 and 1 are unlocked.
			bool unlocked = d.numArtSlots[hero.level-1] > i;
			if(bag.art[i] != null)
			{
				slots[i].Set(i, OnDragStart, OnDragEnd, OnDrop);
				ArtData data = all.Find(a => a.ID == bag.art[i].id);
				slots[i].Set(data.icon[bag.art[i].level], bag.art[i].level, bag, unlocked, ArtifactInfo);
			}
			else
			{
				int level = 0;
				if(!unlocked)
				{
					// For a locked slot, the label shows the first level whose count exceeds i.
					// With numArtSlots {1,1,2,3} and i = 2, the loop stops at j = 3, giving level
					// 4. If no level qualifies, it stays 0.
					for(int j=0; j<d.numArtSlots.Length; j++)
					{
						if(d.numArtSlots[j] > i)
						{
							level = j+1;
							break;
						}
					}
					// Locked slots get no callbacks, so they can be neither dragged from nor
					// dropped on.
					slots[i].Set(i, null, null, null);
				}
				else
					slots[i].Set(i, null, OnDragEnd, OnDrop);
				slots[i].Set(null, level, bag, unlocked, null);
				
			}
		}

		heroIcon.sprite2D = unit.mainImage;

		// curlvl is 1-based, while lastLevelIndex and nextlvl are array indices. With maxLevel 5
		// and level 3, the stats read indices 2, 3 and 4. At level 5, isMax makes next equal the
		// current value.
		int curlvl = hero != null ? hero.level : PPlayer.getLevel(hero.id)-1;
		int lastLevelIndex = unit.maxLevel-1;
		bool isMax = lastLevelIndex == curlvl-1;
		int nextlvl = isMax ? curlvl-1 : curlvl;

		ScrollMenu.instance.titleLabel.localize.key = ((ID)((CityUnitData)hero.data).ID).ToString();
		ScrollMenu.instance.titleLabel.Localize();
		levelLabel.localize.key = "gui_hero_level";
		levelLabel.Localize();
		levelLabel.text = string.Format(levelLabel.text, curlvl);
		// A hero whose data ID is 85 gets the second banner sprite. Hide restores the first one.
		if(((CityUnitData)hero.data).ID == 85)
		{
			banners[0].sprite2D = bannersSprites[1];
			banners[1].sprite2D = bannersSprites[1];
		}
		else
		{
			banners[0].sprite2D = bannersSprites[0];
			banners[1].sprite2D = bannersSprites[0];
		}
		bool showHp = true;
		bool showDmg = true;
		bool showExp = true;
		int listSize = (showHp?1:0) + (showDmg?1:0) + (showExp?1:0);
		int cur, next, last;
		int idx = 0;
		statsList.RefreshList(listSize);
		if(showHp)
		{
			cur = unit.maxHP[curlvl-1];
			next = isMax ? cur : unit.maxHP[nextlvl];
			last = unit.maxHP[lastLevelIndex];
			(statsList.list[idx] as StatProgress).Set(GUIInfoWindow.instance.statsIcons[5],
				"gui_unitinfo_defense", cur, next, last, "{0} [5EC5EA]+ {1}[-]");
			idx++;
		}
		if(showDmg)
		{
			// Damage per attack is divided by attackSpeed and rounded up to give the shown attack
			// value.
			cur 	= Mathf.CeilToInt(unit.damage[curlvl-1] / unit.attackSpeed);
			next 	= isMax ? cur : Mathf.CeilToInt(unit.damage[nextlvl] / unit.attackSpeed);
			last 	= Mathf.CeilToInt(unit.damage[lastLevelIndex] / unit.attackSpeed);
			int iconIdx = unit is RangerData ? 7 : 4;
			(statsList.list[idx] as StatProgress).Set(GUIInfoWindow.instance.statsIcons[iconIdx], 
				"gui_unitinfo_attack", cur, next, last, "{0} [5EC5EA]+ {1}[-]");
			idx++;
		}
		if(showExp)
		{
			cur 	= (int)hero.curExp;
			// The exp bar compares current exp with the requirement for the current level, which
			// serves as both next and last.
			next 	= last = d.expReq[hero.level-1];
			(statsList.list[idx] as StatProgress).Set(GUIInfoWindow.instance.statsIcons[10], 
				"gui_unitinfo_exp", cur, next, last, "{0} [5EC5EA]/ {1}[-]", false);
			idx++;
		}

	descriptionList.RefreshList(4);
	(descriptionList.list[0] as StatAdvanced).Set("gui_unitinfo_movementspeed", unit.moveSpeed.ToString());
	(descriptionList.list[1] as StatAdvanced).Set("gui_unitinfo_attackspeed", unit.attackSpeed.ToString());
	(descriptionList.list[2] as StatAdvanced).Set("gui_unitinfo_attackpower", unit.damage[curlvl-1].ToString());
	(descriptionList.list[3] as StatAdvanced).Set("gui_unitinfo_attackradius", unit.attackRange.ToString());
}

	public void ArtifactInfo(DraggableGUIItem d)
	{
		InventorySlot slot = d as InventorySlot;
		if(slot.bag.art[slot.index] == null)
			return;
		// The info window is told to call Show when it closes, so it returns to this window.
		GUIInfoWindow.instance.returnFunc = Show;
		GUIInfoWindow.instance.Show(slot.bag.art[slot.index]);
	}

	public void Show(PUnit hero)
	{
		this.hero = hero as PHero;
		Show();
	}

	public override void Show()
	{
		base.Show();
		ScrollMenu.instance.Show(PItem.GetAll<PHeroCamp>().Count > 1, true,false, true, ShowPrevHero, ShowNextHero, this.Hide, null);

		RefreshLabels();

		// The tween is reset and replayed so the icon animates on every Show.
		iconTweener.PlayForward();
		iconTweener.ResetToBeginning();
		iconTweener.PlayForward();

	}

	public override void Hide()
	{
		base.Hide();

		banners[0].sprite2D = bannersSprites[0];
		banners[1].sprite2D = bannersSprites[0];
		CancelDrag();
	}

	public void ShowNextHero()
	{
		List<PHeroCamp> camps = PItem.GetAll<PHeroCamp>();
		// Stepping past the last camp wraps to index 0.
		int idx = camps.FindIndex(u => u.hero == hero) + 1;
		Show(camps[idx >= camps.Count ? 0 : idx].hero);
	}

	public void ShowPrevHero()
	{
		List<PHeroCamp> camps = PItem.GetAll<PHeroCamp>();
		int idx = camps.FindIndex(u => u.hero == hero) - 1;
		Show(camps[idx < 0 ? camps.Count-1 : idx].hero);
	}


	public void OnDragStart(DraggableGUIItem d)
	{
		if(d == null)
			return;
		InventorySlot slot = d as InventorySlot;
		UICursor.Set(slot.icon.sprite2D);
		// The slot is hidden while the cursor carries its icon. CancelDrag shows it again.
		slot.Hide();
		currentDrag = d;
	}

	public void OnDragEnd(DraggableGUIItem d)
	{
		CancelDrag();
	}

	public void OnDrop(DraggableGUIItem d)
	{
		// A drop with no drag in progress only resets the drag state.
		if(d == null || currentDrag == null)
		{
			CancelDrag();
			return;
		}
		InventorySlot a = currentDrag as InventorySlot;
		InventorySlot b = d as InventorySlot;

		// Each slot carries its own bag, so this swap also moves artifacts between the player bag
		// and the hero bag. Dropping on an empty slot moves null into the source.
		PArt t = b.bag.art[b.index];
		b.bag.art[b.index] = a.bag.art[a.index];
		a.bag.art[a.index] = t;

		RefreshLabels();
		currentDrag = null;
		UICursor.Set(null);
	}

	void CancelDrag()
	{
		// The slot is kept before currentDrag is cleared so that the hidden source slot can be
		// shown again.
		InventorySlot t = currentDrag as InventorySlot;
		currentDrag = null;
		UICursor.Set(null);
		if(t)
			t.Show();
	}
}
