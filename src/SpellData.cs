/*
 * Spell records. SpellData implements IUnitData, exposing its prefab array as visual and its ID
 * through Data.getID. SpellRangedData adds bullet range, delay, count and value arrays, plus a
 * team, a bullet and a random factor.
 */
using UnityEngine;

public class SpellData : Data, IUnitData
{
	public GameObject[] prefab;

	public int manaReq;
	public int delta;

	public GameObject[] visual {
		get {
			return prefab;
		}
	}

	int IUnitData.getID ()
	{
		return getID();
	}
}

public class SpellRangedData : SpellData {

	public float[] bulletRange;
	public float[] bulletDelay;
	public int[] bulletCount;
	public int[] bulletValue;
	public UnitTeam team;

	public MagicBullet bullet;
	public float randomFactor;
}
