using UnityEngine;

/// <summary>
/// Confirm and cancel buttons over a building being placed.
/// </summary>
public class FloatingConstructionMenu : FloatingElement
{
	public UI2DSprite yButton;						// Confirm; the tutorial points at it.
	[SerializeField] private UI2DSprite nButton;	// Cancel.

	protected override void Awake()
	{
		base.Awake();
		yButton.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "Confirm"));
		nButton.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "Cancel"));
	}

	private void Confirm()
	{
		GUIManager.instance.ConfirmConstruction();
	}

	private void Cancel()
	{
		GUIManager.instance.CancelConstruction();
	}
}
