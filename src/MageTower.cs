/*
 * A building that exposes MageTowerData and creates a PMageTower profile.
 */
using UnityEngine;

public class MageTower : CityBuilding {

    public MageTowerData data
    {
        get { return _data as MageTowerData; }
    }

    public PMageTower pData {
        get { return _pData as PMageTower; }
    }

    override protected void createProfile() {
        _pData = new PMageTower();
    }

}
