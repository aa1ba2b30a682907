/*
 * Barracks button in the combat bar. It sets a unit icon scaled to the original height and the
 * sprite's aspect. On press it becomes the single selection across CombatIcon, CombatIconBarrack
 * and CombatIconHero, then asks GUIManager to cast its spawn type and index. Barracks and Hero
 * types then wait on Spawner.onBarracksSpawn, whose Done greys and locks the button and asks
 * GUIManager to update the barracks.
 */
using UnityEngine;

public class CombatIconBarrack : GUIItem
{
	[SerializeField] public UI2DSprite iconSprite;
	[SerializeField] private UIButton button;
	private SpawnType st;

	private int originalWidth;
	private int originalHeight;
	private float originalY;

	public static CombatIconBarrack selectedCombatIcon;
    public bool done;

	private void Awake ()
	{
		originalHeight = iconSprite.height;
		originalWidth = iconSprite.width;
		originalY = iconSprite.transform.localPosition.y;
	}
	
	public void SetCombatButton (int index, Sprite iconSprite, SpawnType st, int amount = 0)
    {
		this.index = index;

		if (iconSprite != null)
		{
			this.iconSprite.sprite2D = iconSprite;

			
			float ratio;

            this.iconSprite.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x,
                    originalY, this.iconSprite.transform.localPosition.z);
            // Width follows the sprite's aspect: a 120x80 rect with original height 40 gives width
            // 60.
            ratio = iconSprite.rect.width / iconSprite.rect.height;

            this.iconSprite.height = originalHeight;
            this.iconSprite.width = (int)(this.iconSprite.height * ratio);
			
			
		}
        
		this.iconSprite.color = Color.white;
        this.st = st;

        // Deselecting before re-enabling drops any Done subscription left from an earlier
        // selection.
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

        if (selectedCombatIcon)
            selectedCombatIcon.Deselect();

        if (CombatIconHero.selectedCombatIcon)
            CombatIconHero.selectedCombatIcon.Deselect();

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

    public void Done()
    {
        done = true;

		button.enabled = false;
		iconSprite.color = Color.grey;
		
        Deselect();
		
		GUIManager.instance.UpdateBarracks ();
    }
}
