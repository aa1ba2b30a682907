using UnityEngine;
using System.Collections;

/// <summary>
/// Name and level of the selected building, above it. When hidden it fades out and hands the
/// building to onDeactivate.
/// </summary>
public class FloatingBuildingTitle : FloatingElement
{
	public delegate void EventHandler(MonoBehaviour monoBehaviour);

	[SerializeField] private UILabel label;		// Its key's text takes the name and the level.

	public EventHandler onDeactivate;

	private CityBuilding building;
	private TweenAlpha alphaTweener;
	private bool hiding;

	protected override void Awake()
	{
		base.Awake();
		alphaTweener = GetComponent<TweenAlpha>();
	}

	public void SetBuilding(CityBuilding building)
	{
		this.building = building;
		hiding = false;
		Refresh();
		alphaTweener.PlayForward();
	}

	/// <summary>
	/// Localize restores the template, so the name and level are formatted in afresh. Level 0 shows
	/// the name only.
	/// </summary>
	public void Refresh()
	{
		if (building == null)
			return;

		label.Localize();
		string buildingName = Localization.Get((ID)building.data.ID + "_name");
		label.text = building.level > 0 ? string.Format(label.text, buildingName, building.level) : buildingName;
	}

	/// <summary>
	/// Pooled titles are inactive already and are left as they are.
	/// </summary>
	public void Hide()
	{
		if (!gameObject.activeInHierarchy || hiding)
			return;
		hiding = true;
		alphaTweener.PlayReverse();
		StartCoroutine(HideRoutine());
	}

	private void OnLocalize()
	{
		Refresh();
	}

	private void OnDisable()
	{
		hiding = false;
		alphaTweener.PlayForward();
		alphaTweener.ResetToBeginning();
	}

	private IEnumerator HideRoutine()
	{
		while (hiding && alphaTweener.value > 0)
			yield return null;
		if (hiding && onDeactivate != null)
			onDeactivate(building);
	}
}
