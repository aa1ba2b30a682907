using UnityEngine;

/// <summary>
/// Island on the episode map or the PvP map. Pressing an active or locked island plays or unlocks
/// its level through the GUI manager, or attacks the PvP enemy it shows.
/// </summary>
public class IslandIcon : MonoBehaviour
{
	public enum IconState
	{
		locked,
		active,
		hidden,
		complete,
		project
	}

	public int levelIndex;							// The level in the episode; -1 is the episode's random map.
	[HideInInspector] public int episodeIndex;

	[SerializeField] private GameObject[]	stateFolds;	// The look of each state, in the order of IconState.
	[SerializeField] private GameObject		priceFold;
	[SerializeField] private UILabel		priceLabel;
	[SerializeField] private UI2DSprite		priceSprite;
	[SerializeField] private UILabel		timeLabel;
	[SerializeField] private GameObject		enemyFold;
	[SerializeField] private UILabel		enemyNameLabel;
	[SerializeField] private UILabel		enemyEloLabel;

	private IconState state;
	private PvpInfo enemy;

	/// <summary>
	/// Sets the island. A locked island shows its price with the price icon; an active one shows
	/// the seconds left of its unlock when the price is above 0. A PvP island shows its enemy.
	/// </summary>
	public void SetIsland (IconState state, int price, Sprite priceIcon, PvpInfo enemy = null)
	{
		this.state = state;
		this.enemy = enemy;

		for (int i = 0; i < stateFolds.Length; i++)
			NGUITools.SetActive (stateFolds[i], i == (int)state);

		NGUITools.SetActive (priceFold, state == IconState.locked && priceIcon != null);
		priceLabel.text = price.ToString ();
		priceSprite.sprite2D = priceIcon;

		NGUITools.SetActive (timeLabel.gameObject, state == IconState.active && price > 0);
		timeLabel.text = GUIManager.BuildTimeLeftLabel (0, price);

		NGUITools.SetActive (enemyFold, enemy != null);
		if (enemy != null)
		{
			enemyNameLabel.text = enemy.name;
			enemyEloLabel.text = enemy.elo.ToString ();
		}
	}

	/// <summary>
	/// Sent by NGUI when the island's collider is clicked.
	/// </summary>
	private void OnClick ()
	{
		if (state != IconState.active && state != IconState.locked)
			return;

		if (enemy != null)
			GUIManager.instance.PVPAttack (enemy);
		else
			GUIManager.instance.EpisodeButton (episodeIndex, levelIndex);
	}
}
