using System.Collections.Generic;
using UnityEngine;

/// <summary> Keeps track of the list of items. </summary>
/// <remarks>
/// Can be used to revalidate the available amount of item GUIObjects in the scrollView.
/// </remarks>
public class GUIItemList : MonoBehaviour
{
	[SerializeField] private Transform		prefab;
	[HideInInspector] public UIScrollView	scrollView;
	public UIGrid							grid;

	[HideInInspector] public List<GUIItem>	list = new List<GUIItem> ();	// Used list of GUIItem's that are used and hidden
	private int								_intendedAmount;				// The amount there should actually be

	/// <summary>
	/// Gets the <see cref="GUIItemList"/> at the specified index.
	/// </summary>
	/// <param name="index">Index.</param>
	public GUIItem this[int index]
	{
		get
		{
			return list[index];
		}
	}

	/// <summary> Gets the amount of used GUIItem's in the list . </summary>
	/// <value> The amount of items in the list. </value>
	public int count
	{
		get
		{
			return list.Count;
		}
	}

	/// <summary>
	/// Gets the active count in <see cref="GUIItemList"/>.
	/// </summary>
	/// <value>The active count.</value>
	public int activeCount
	{
		get
		{
			// Counts items active in hierarchy, so an inactive parent makes this zero.
			return list.FindAll (gi => gi.gameObject.activeInHierarchy).Count;
		}
	}

	/// <summary>
	/// Gets the intended amount.
	/// </summary>
	/// <value>The intended amount.</value>
	public int intendedAmount
	{
		get
		{
			return _intendedAmount;
		}
	}

	private void Awake ()
	{
		scrollView = GetComponentInChildren<UIScrollView>();
	}

	/// <summary>
	/// Refreshs the list with the given amount.
	/// </summary>
	public void RefreshList (int amount)
	{
		_intendedAmount = amount;
		// Activation runs first on existing items only; new items below start active as
		// instantiated from the prefab.
		ActivateAvailableObjects (amount);

		if (list.Count < amount)
		{
			int add = amount - list.Count;
			for (int i = 0; i < add; i++)
				 AddItemObject ();
		}

		// Reposition after adding so the grid lays out the new children.
		grid.Reposition ();
	}

	/// <summary>
	/// Activates the available objects.
	/// </summary>
	/// <param name='amount'>Amount.</param>
	private void ActivateAvailableObjects (int amount)
	{
		if (list.Count < amount)
			amount = list.Count;

		for (int i = 0; i < amount; i ++)
			list[i].gameObject.SetActive (true);

		for (int i = amount; i < list.Count; i++)
			list[i].gameObject.SetActive (false);
	}

	/// <summary>
	/// Adds the item object.
	/// </summary>
	private void AddItemObject ()
	{
		Transform t = Instantiate(prefab) as Transform;

		t.parent = grid.transform;
		// Reparenting can alter scale, so it is reset for the NGUI grid.
		t.localScale = Vector3.one;

		t.name = string.Format ("{0} {1}", prefab.name, list.Count);
		
		GUIItem item = t.gameObject.GetComponent<GUIItem>();

		// The index equals its place in the list, since items are only ever appended.
		item.index = list.Count;

		list.Add (item);
	}
}
