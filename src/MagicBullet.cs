/*
 * Base for area spells: it holds the target team, range and amount, and its Bang plays the impact
 * sound when one is named.
 */
using UnityEngine;

public class MagicBullet : MonoBehaviour {
    public	UnitTeam	targetTeam;	
	public	float		range;	
	public	int			value;
	
	public	string		impactSound;

    protected virtual void Start()
    {
    }
	
	protected virtual void Bang()
	{
		if(!string.IsNullOrEmpty(impactSound)) {
			SoundManager.Play(impactSound, transform.position, 1f);
		}
	}
}
