/*
 * Hero button in the combat bar that shares the select-and-cast behaviour and also tracks its
 * hero's health. SetCombatButton stores the hero, sizes the icon from the original width and the
 * sprite's aspect, and shows either the label or the health bar. Each frame, Update finds the live
 * unit whose pData is that hero and maps its HP onto the bar. Select clears the selection in all
 * three combat icon classes, so only one of them is selected. Done disables the button without
 * greying it.
 */
using UnityEngine;
public class CombatIconHero : GUIItem
{
	[SerializeField] public UI2DSprite iconSprite;
	[SerializeField] public UI2DSprite backSprite;
	[SerializeField] public UI2DSprite back2Sprite;
	[SerializeField] public UI2DSprite healthBackground;
	[SerializeField] public UI2DSprite healthForeground;
	[SerializeField] public UI2DSprite highlightSprite;
	[SerializeField] private GameObject highlight;
	[SerializeField] private UIButton button;
	[SerializeField] private UISlider healthbar;
	[SerializeField] private UILabel label;
	private SpawnType st;

    private int originalWidth;
    private int originalHeight;
    private float originalY;

	private PHero hero;
	private bool heroFound;
	
	public static CombatIconHero selectedCombatIcon;
    public bool done;

	private void Awake ()
	{
		originalHeight = iconSprite.height;
		originalWidth = iconSprite.width;
		originalY = iconSprite.transform.localPosition.y;
	}

	private void OnDisable ()
	{
		// Reset on disable so the next battle starts with a full bar, no hero and no selection.
		healthbar.value = 1;
		heroFound = false;
		hero = null;
		Deselect();
	}
	
	public void SetCombatButton (int index, Sprite iconSprite, SpawnType st, int amount = 0, PHero hero = null)
    {
		this.hero = hero;
		this.index = index;

		if (iconSprite != null)
		{
			this.iconSprite.sprite2D = iconSprite;

            this.iconSprite.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x,
                    originalY, this.iconSprite.transform.localPosition.z);
            float ratio = iconSprite.rect.height / iconSprite.rect.width;

            this.iconSprite.width = originalWidth;
            this.iconSprite.height = (int)(this.iconSprite.width * ratio);
		}
		// The health bar shows only when the label is hidden, which is a non-Magic slot with
		// amount 0. A Hero with an amount gets the localized text and no bar.
		if (amount > 0 || st == SpawnType.Magic)
        {
			if(st != SpawnType.Hero)
			{
            	label.text = amount.ToString();
			}
			else
			{
				label.text = Localization.Get("gui_combat_herohurt");
			}
			NGUITools.SetActive (healthbar.gameObject, false);
            label.enabled = true;
        }

		else
		{
			NGUITools.SetActive (healthbar.gameObject, true);
            label.enabled = false;
		}
		this.st = st;

        // Clears any leftover Done subscription before the button is reused.
        Deselect();
		button.enabled = true;
        done = false;
    }
	
    public void Select()
    {
        if (done)
            return;

        if (CombatIcon.selectedCombatIcon)
            CombatIcon.selectedCombatIcon.Deselect();
        if (CombatIconBarrack.selectedCombatIcon)
            CombatIconBarrack.selectedCombatIcon.Deselect ();
        if (selectedCombatIcon)
            selectedCombatIcon.Deselect();

        selectedCombatIcon = this;

        GUIManager.instance.Cast(st, index);

        if (st == SpawnType.Barracks || st == SpawnType.Hero)
            Spawner.onBarracksSpawn += Done;
    }
	
    public void Deselect()
    {
        if (selectedCombatIcon == this)
            selectedCombatIcon = null;
        Spawner.onBarracksSpawn -= Done;
    }
	
	private void Update ()
	{
		// Without a hero, or while the bar is hidden, there is nothing to track.
		if (hero == null || !healthbar.gameObject.activeInHierarchy)
			return;

		// A unit that is not a DamageDealer casts to null and counts as not found.
		DamageDealer unit = Static.instance.uManager.units.Find(u => u.pData == hero) as DamageDealer;

		if (unit == null)
		{
			// heroFound marks that the hero was once found, so its disappearance reads as dead (bar 0)
			// rather than not yet spawned.
			if (heroFound)
			  healthbar.value = 0;

			return;
		}
		
		heroFound = true;
		MeleeData data = (hero.data as CityUnitData).data as MeleeData;
		// Levels index the maxHP table from 1. A level 3 hero with 150 HP and maxHP[2] of 300
		// gives a bar value of 0.5.
		healthbar.value = unit.HP / ((float)data.maxHP[hero.level - 1]);
	}

    public void Done()
    {
        done = true;

		button.enabled = false;
        Deselect();
    }
}
