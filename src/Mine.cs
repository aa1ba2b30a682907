/*
 * A mine joins the static mineList once built or loaded, copying its resource type from data and
 * keeping its profile in mines; destroying it takes it off the list.
 */
using System.Collections.Generic;

using UnityEngine;

public class Mine : CityBuilding {
    public static readonly List<Mine> mineList = new List<Mine>();

    [HideInInspector]
    public  ResourceType type;
    [HideInInspector]
    public  PMine mines;

    public MineData data
    {
        get { return _data as MineData; }
    }

    public PMine pData {
        get { return _pData as PMine; }
    }
    
    override protected void createProfile() {
        _pData = new PMine();
        // The new profile takes its resource type from the building data.
        pData.type = data.resorceType;
    }

    public void SetMine() {
        mines = pData;
        type = data.resorceType;
        mineList.Add(this);
    }

    public override void OnConstructionFinished() {
        base.OnConstructionFinished();
        SetMine();
    }
    
    protected override void OnLoaded() {
        base.OnLoaded();
        SetMine();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        mineList.Remove(this);
    }
}
