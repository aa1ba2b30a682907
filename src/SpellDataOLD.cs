/*
 * Serializable spell settings. A component holds a hidden list of SingleSpellData entries. Each
 * entry gives a spell's prefab, area, delay, targets and icons, plus SpellModifierData that change
 * a UnitProp through value and duration arrays.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SingleSpellData
{
	public int levelRequirement = 1;
	public GameObject prefab;
	public float radius;
	public float applyDelay;
	public UnitTeam targetTeam;
	public int unitMask;
	public Sprite activeIcon;
	public Sprite inactiveIcon;
	public SpellModifierData[] modifiers;
}

[System.Serializable]
public class SpellModifierData
{
	public int unitMask;
	public UnitProp property;
	public float[] value;
	public GameObject prefab;
	public float[] duration;
}

[System.Serializable]
public class SpellDataOLD : MonoBehaviour
{
	[HideInInspector]
	public List<SingleSpellData> spellData = new List<SingleSpellData>();
}
