/*
 * Unit base for spells, exposing its data as SpellData with an empty overridable Start.
 */
using UnityEngine;

public class Spell : Unit
{	
	public SpellData data
	{
		get { return _data as SpellData; }
	}
	
	protected virtual void Start()
	{
		
	}
}
