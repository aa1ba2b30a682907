/*
 * Empty Data subclass, so Item.GetAll<GenUnitData>() returns every Gen record together.
 */
using UnityEngine;

public class GenUnitData: Data
{
	
}
