/*
 * Spawn area that caches the unit manager and player on Awake and stores a selected barracks
 * index; its tap handler is empty.
 */
using UnityEngine;

public class SpawnRect : MonoBehaviour
{
	private UnitManager uManager;
	private Player player;
	
	public delegate void BarracksSpawn();
    public static BarracksSpawn onBarracksSpawn;

    private int selectedBarracks;
    public GameObject BoatArmy;
    public GameObject BoatHero;

    // Use this for initialization
    void Awake()
    {        
        uManager = Static.instance.uManager;
		player = Static.instance.Player;
    }

    private void OnTap(Vector3 coords)
    {

    }
	
	public void SetSpawnProp(int index)
    {
        selectedBarracks = index;
    }

    private void OnDestroy()
    {
        // The static onBarracksSpawn callback is cleared when this object is destroyed, dropping
        // every subscriber.
        onBarracksSpawn = null;
    }
}
