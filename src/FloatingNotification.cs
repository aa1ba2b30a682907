using UnityEngine;
using System.Collections;

/// <summary>
/// Icon bubble above a building: a collect or interact icon, or the info badge. Pressing it hands
/// the building to onPress; when deactivated it fades out and hands the building to onDeactivate.
/// </summary>
public class FloatingNotification : FloatingElement
{
	public delegate void EventHandler(MonoBehaviour monoBehaviour);

	[SerializeField] private UILabel	iconLabel;		// Shows the icon's tag, as "{go}", in the icon font.
	[SerializeField] private GameObject	infoBadge;		// Shown for the "{ub}" tag instead of an icon.
	[SerializeField] private TweenColor	colorTweener;	// From the normal colour to the warning colour.

	[HideInInspector] public MonoBehaviour bindedObject;
	public EventHandler onDeactivate;
	public EventHandler onPress;

	private TweenAlpha alphaTweener;
	private bool deactivating;

	protected override void Awake()
	{
		base.Awake();
		alphaTweener = GetComponent<TweenAlpha>();
	}

	public void SetNotification(string iconName, CityBuilding bound)
	{
		bool info = iconName == "{ub}";
		NGUITools.SetActive(infoBadge, info);
		NGUITools.SetActive(iconLabel.gameObject, !info);
		iconLabel.text = iconName;

		bindedObject = bound;
		// A notification set again while it fades out stays.
		deactivating = false;
		alphaTweener.PlayForward();
	}

	/// <summary>
	/// Fades to the warning colour (an overloaded mine) or back to the normal one.
	/// </summary>
	public void ToggleColor(bool warning)
	{
		if (warning)
			colorTweener.PlayForward();
		else
			colorTweener.PlayReverse();
	}

	/// <summary>
	/// Sets the colour at once: the start of the reverse way is the warning colour, the start of the
	/// forward way the normal one, and the tween is stopped there.
	/// </summary>
	public void ToggleColorInstant(bool warning)
	{
		if (warning)
			colorTweener.PlayReverse();
		else
			colorTweener.PlayForward();
		colorTweener.ResetToBeginning();
		colorTweener.enabled = false;
	}

	public void Deactivate()
	{
		if (deactivating)
			return;
		deactivating = true;
		alphaTweener.PlayReverse();
		StartCoroutine(DeactivateRoutine());
	}

	/// <summary>
	/// Sent by NGUI when the notification's collider is clicked.
	/// </summary>
	private void OnClick()
	{
		if (onPress != null)
			onPress(bindedObject);
	}

	private void OnDisable()
	{
		deactivating = false;
		alphaTweener.PlayForward();
		alphaTweener.ResetToBeginning();
	}

	private IEnumerator DeactivateRoutine()
	{
		while (deactivating && alphaTweener.value > 0)
			yield return null;
		if (deactivating && onDeactivate != null)
			onDeactivate(bindedObject);
	}
}
