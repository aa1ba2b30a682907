/*
 * Design record that adds a rarity, an icon array and a value array to Data.
 */
using UnityEngine;

public class ArtData: Data
{
    public int rarity;
    public Sprite[] icon;
    public int[] value;
}
