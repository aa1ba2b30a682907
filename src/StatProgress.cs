using UnityEngine;

/// <summary>
/// Stat row of the info and hero windows: the current value and the next one, as a label and as two
/// bars measured against the last level's value.
/// </summary>
public class StatProgress : GUIItem
{
	[SerializeField] private UI2DSprite		icon;
	[SerializeField] private UILabel		nameLabel;
	[SerializeField] private UILabel		valueLabel;
	[SerializeField] private UIProgressBar	currentBar;
	[SerializeField] private UIProgressBar	nextBar;		// Behind the current bar, showing the gain.

	/// <summary>
	/// Sets the row. The format gets the current value and, with increase set, the gain to the next
	/// value, else the next value itself (as for experience over the amount needed). With no gain
	/// left only the current value is written.
	/// </summary>
	public void Set (Sprite icon, string labelKey, int cur, int next, int last, string format, bool increase = true)
	{
		this.icon.sprite2D = icon;

		nameLabel.localize.key = labelKey;
		nameLabel.Localize ();

		if (increase && next <= cur)
			valueLabel.text = cur.ToString ();
		else
			valueLabel.text = string.Format (format, cur, increase ? next - cur : next);

		currentBar.value = (float)cur / last;
		nextBar.value = (float)next / last;
	}
}
