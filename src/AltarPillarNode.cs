using UnityEngine;

/// <summary>
/// Altar pillar node in ItemAltarPanel.
/// </summary>
public class AltarPillarNode : MonoBehaviour 
{
	[SerializeField] private GameObject locked;		// Game object with the locked sprite.
	[SerializeField] private GameObject unlocked;	// Game object with the unlocked sprite.

	public void Set (bool locked)
	{
		NGUITools.SetActive (this.locked, locked);
		NGUITools.SetActive (unlocked, !locked);
	}
}
