using UnityEngine;

/// <summary>
/// Unit card in the barrack's training queue; its cancel button takes a unit of its kind out of
/// the queue. The first card of the queue shows the training of its current unit on a progress bar.
/// </summary>
public class TrainingUnitIcon : UnitIcon
{
	[SerializeField] private UIProgressBar	progressBar;
	[SerializeField] private UILabel		timeLabel;
	[SerializeField] private UIButton		cancelButton;

	private PBarrack barrack;

	protected override void Awake ()
	{
		base.Awake ();
		cancelButton.onClick.Add (new EventDelegate (this, "CancelButton"));
		// Only the card given a barrack shows the bar.
		NGUITools.SetActive (progressBar.gameObject, false);
	}

	private void CancelButton ()
	{
		GUIBarrackWindow.instance.CancelUnit (ut);
	}

	/// <summary>
	/// Shows the training of the barrack's current unit on this card.
	/// </summary>
	public void SetProgressBar (PBarrack barrack)
	{
		this.barrack = barrack;
		NGUITools.SetActive (progressBar.gameObject, true);
		Refresh ();
	}

	private void Update ()
	{
		if (barrack != null)
			Refresh ();
	}

	private void Refresh ()
	{
		float progress = Production.GetCurrentUnitProgress (barrack);
		float finishTime = Production.GetCurrentUnitTrainingTime (barrack);
		// As on the floating bars, a sliver of the bar stays visible at the start.
		progressBar.value = Mathf.Clamp (progress / finishTime, 0.01f, 1);
		timeLabel.text = GUIManager.BuildTimeLeftLabel (progress, finishTime);
	}
}
