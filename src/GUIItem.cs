/*
 * Base GUI component holding the index that handlers receive to identify it.
 */
using UnityEngine;

public class GUIItem : MonoBehaviour
{
	[HideInInspector] public int index;
}
