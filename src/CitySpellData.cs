/*
 * City-side record pairing a SpellData with an appear vector.
 */
using UnityEngine;

public class CitySpellData: CityUnitData {

	public SpellData spell;
	public Vector2 appear;
}
