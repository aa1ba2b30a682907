using UnityEngine;

public class BuildingIcon : GUIItem
{
	[SerializeField] private UI2DSprite	icon;
	[SerializeField] private UILabel	label;

	/// <summary> Sets the menu item button. </summary>
	/// <param name="index"> Index. </param>
	/// <param name="icon"> Building icon. </param>
	public void Set (int index, Sprite icon, int amount = 0)
	{
		// A non-zero sized icon keeps its width; height follows the sprite's aspect ratio.
		this.index = index;
		this.icon.sprite2D = icon;

		if (icon)
		  this.icon.height = (int)(this.icon.width * (icon.bounds.extents.y / icon.bounds.extents.x));

		// The count label shows only for 2 or more, as "x2".
		if (amount > 1)
		{
			NGUITools.SetActive (label.cachedGameObject, true);
			label.text = "x" + amount;
		}

		else
			NGUITools.SetActive (label.cachedGameObject, false);
	}
}
