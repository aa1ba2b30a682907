/*
 * Battlefield component that caches the unit manager on Start and stores a prefab name set through
 * SetSpawnProp; its tap handler is empty.
 */
using UnityEngine;

public class BattleGround : MonoBehaviour
{	
	private UnitManager uManager;
    private string spawnPrefabName;

    // Use this for initialization
    void Start()
    {        
        uManager = Static.instance.uManager;
    }

    private void OnTap(Vector3 coords)
    {

    }
	
	public void SetSpawnProp(string prefabName)
    {
        spawnPrefabName = prefabName;
    }
}
