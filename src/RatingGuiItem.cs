using UnityEngine;

/// <summary>
/// Row of the rating table: place, avatar, name and rating of a player. The explore button hands
/// the player's id to its handler; the player's own row is marked and has no explore button.
/// </summary>
public class RatingGuiItem : GUIItem
{
	public delegate void EventHandler (string udid);

	[SerializeField] private UILabel	placeLabel;
	[SerializeField] private UILabel	nameLabel;
	[SerializeField] private UILabel	eloLabel;
	[SerializeField] private UI2DSprite	eloIcon;
	[SerializeField] private UI2DSprite	avatarSprite;
	[SerializeField] private UI2DSprite	backgroundSprite;
	[SerializeField] private GameObject	meFold;			// Marks the player's own row.
	[SerializeField] private UIButton	exploreButton;
	[SerializeField] private Sprite[]	avatars;		// By the player's avatar number.
	[SerializeField] private Color[]	rowColors;		// Background of even and odd rows.

	private string udid;
	private EventHandler onExplore;

	private void Awake ()
	{
		exploreButton.onClick.Add (new EventDelegate (this, "ExploreButton"));
	}

	public void Set (int row, int place, string name, string udid, int avatar, int elo, Sprite icon, bool isMe, EventHandler onExplore)
	{
		index = row;
		this.udid = udid;
		this.onExplore = onExplore;

		placeLabel.text = place.ToString ();
		nameLabel.text = name;
		eloLabel.text = elo.ToString ();
		eloIcon.sprite2D = icon;
		avatarSprite.sprite2D = avatars[avatar];
		backgroundSprite.color = rowColors[row % 2];

		NGUITools.SetActive (meFold, isMe);
		NGUITools.SetActive (exploreButton.gameObject, !isMe);
	}

	private void ExploreButton ()
	{
		if (onExplore != null)
			onExplore (udid);
	}
}
