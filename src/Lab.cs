/*
 * A building whose only addition is creating a PLab profile.
 */
using UnityEngine;

public class Lab : CityBuilding {

    public PLab pData {
        get { return _pData as PLab; }
    }

    override protected void createProfile() {
        _pData = new PLab();
    }

}
