using UnityEngine;

/// <summary>
/// Row of the battle's task list: a goal (main) or one of its conditions, with the condition's
/// progress and a mark once it is done or failed.
/// </summary>
public class CombatTaskGUIItem : GUIItem
{
	[SerializeField] private UILabel	nameLabel;
	[SerializeField] private UILabel	progressLabel;
	[SerializeField] private GameObject	mainFold;		// The goal's look; conditions go without it.
	[SerializeField] private GameObject	doneMark;
	[SerializeField] private GameObject	failedMark;

	[HideInInspector] public bool main;
	private string format;

	/// <summary>
	/// Sets the row. The progress holds the count reached and the count needed, written through the
	/// format; a row without progress (a goal) shows none.
	/// </summary>
	public void Set (string nameKey, bool main, int[] progress, string format)
	{
		this.main = main;
		this.format = format;

		nameLabel.localize.key = nameKey;
		nameLabel.Localize ();
		NGUITools.SetActive (mainFold, main);

		UpdateProgress (progress, false, false);
	}

	public void UpdateProgress (int[] progress, bool done, bool failed)
	{
		NGUITools.SetActive (progressLabel.gameObject, progress != null);
		if (progress != null)
			progressLabel.text = string.Format (format, progress[0], progress[1]);

		NGUITools.SetActive (doneMark, done);
		NGUITools.SetActive (failedMark, failed);
	}
}
