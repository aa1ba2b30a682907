using UnityEngine;

/// <summary>
/// Description row of the info and hero windows: a localized name and its value.
/// </summary>
public class StatAdvanced : GUIItem
{
	[SerializeField] private UILabel nameLabel;
	[SerializeField] private UILabel valueLabel;

	public void Set (string labelKey, string value)
	{
		nameLabel.localize.key = labelKey;
		nameLabel.Localize ();
		valueLabel.text = value;
	}
}
