/*
 * Combat bar button for a unit, hero or spell. SetCombatButton sets and sizes the icon by spawn
 * type, fills the count label, resets the colours to white and makes the button pressable again.
 * Select makes this the one selected CombatIcon through the static selectedCombatIcon and asks
 * GUIManager to cast its spawn type and index. Barracks and Hero selections hook Done to
 * Spawner.onBarracksSpawn, so the next barracks spawn greys out, disables and deselects the
 * button. Awake must run before SetCombatButton, because sizing starts from the values it caches.
 */
using UnityEngine;

public class CombatIcon : GUIItem
{
    [SerializeField] private UILabel label;
	[SerializeField] public UI2DSprite iconSprite;
	[SerializeField] public UI2DSprite manaSprite;
	[SerializeField] public UI2DSprite backSprite;
	[SerializeField] public UI2DSprite highlightSprite;
	[SerializeField] private GameObject highlight;
	[SerializeField] private UIButton button;
	private string format = "{0}";
	private SpawnType st;

	private int originalWidth;
	private int originalHeight;
	private float originalY;

    public static CombatIcon selectedCombatIcon;
    public bool done;

	/// <summary>
	/// Cached once so each resize starts from the editor-set size rather than from the last resize.
	/// </summary>
	private void Awake ()
	{
		originalHeight = iconSprite.height;
		originalWidth = iconSprite.width;
		originalY = iconSprite.transform.localPosition.y;
	}
	
	public void SetCombatButton (int index, Sprite iconSprite, SpawnType st, int amount = 0)
    {
		this.index = index;

		highlight.SetActive (false);

		manaSprite.enabled = (st == SpawnType.Magic);

		if (iconSprite != null)
		{
			this.iconSprite.sprite2D = iconSprite;

			
			float ratio;
			// Hero icons keep the original width and take their height from the sprite's aspect: a
			// 100x150 rect at width 40 gives height 60. The other types keep the height and derive
			// the width.
			switch(st)
			{
			case SpawnType.Hero:

                this.iconSprite.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x,
                    originalY, this.iconSprite.transform.localPosition.z);
				ratio = iconSprite.rect.height / iconSprite.rect.width;
				
				this.iconSprite.width = originalWidth;
				this.iconSprite.height = (int)(this.iconSprite.width * ratio);
				
				break;
				
			// Magic icons sit one unit lower and are one unit taller and wider. A 150x100 rect
			// with original height 40 gives height 41 and width (int)61.5 + 1 = 62.
			case SpawnType.Magic:

				this.iconSprite.transform.localPosition = new Vector3 (this.iconSprite.transform.localPosition.x, originalY-1, this.iconSprite.transform.localPosition.z);
				ratio = iconSprite.rect.width / iconSprite.rect.height;
				
				this.iconSprite.height = originalHeight + 1;
				this.iconSprite.width = (int)(this.iconSprite.height * ratio)+1;
				
				break;
				
			default:

                this.iconSprite.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x,
                       originalY, this.iconSprite.transform.localPosition.z);
				ratio = iconSprite.rect.width / iconSprite.rect.height;
				
				this.iconSprite.height = originalHeight;
				this.iconSprite.width = (int)(this.iconSprite.height * ratio);
				
				break;
			}
			
		}
        // Magic shows its amount even when it is zero. A Hero with an amount shows the localized
        // text instead of a number.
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
            label.enabled = true;
        }

        else
            label.enabled = false;
		
		backSprite.color = Color.white;
		this.iconSprite.color = Color.white;
        this.st = st;

        Deselect();
		button.enabled = true;
        done = false;
    }

	/// <summary>
	/// A spell slot without a spell, empty or locked at the tower's level: no icon or label, and it
	/// cannot be pressed.
	/// </summary>
	public void SetCombatButton (bool noSpell, bool locked)
	{
		highlight.SetActive (false);
		manaSprite.enabled = false;
		label.enabled = false;
		iconSprite.sprite2D = null;
		Done();
	}

    public void SetLabelColor(Color color)
    {
        label.color = color;
    }

    public void SetLabelText(int amount)
    {
        label.text = amount.ToString();
    }

    public void Select()
    {
        if (done)
            return;

        if (selectedCombatIcon)
            selectedCombatIcon.Deselect();

        selectedCombatIcon = this;
        highlight.gameObject.SetActive (true);

        GUIManager.instance.Cast(st, index);

        // Re-selecting this icon first deselects it, which removes Done before it is added again,
        // so it stays subscribed once.
        if (st == SpawnType.Barracks || st == SpawnType.Hero)
	        Spawner.onBarracksSpawn += Done;
    }

    public void Deselect()
    {
        highlight.gameObject.SetActive(false);

        if (selectedCombatIcon == this)
            selectedCombatIcon = null;
        Spawner.onBarracksSpawn -= Done;
    }

    public void Done()
    {
        done = true;

		button.enabled = false;
		backSprite.color = Color.grey;
		iconSprite.color = Color.grey;
		
        Deselect();
    }
}
