/*
 * On start, spawns the camp's single hero from its PHeroCamp record through the battle unit
 * manager and attaches its art. It gives the hero a search radius of 9 and the camp's team, then
 * places it near the centre of the parent's collider.
 */
using UnityEngine;

public class BattleHeroCamp : BattleBuilding
{
    protected override void Start()
    {
        base.Start();

        InitialPopulate();
    }

    public void InitialPopulate()
    {
        PHeroCamp pHero = pData as PHeroCamp;

        CityUnitData cityUnitData = Data.GetByID(pHero.hero.id) as CityUnitData;

        BattleUManager bUman = Static.instance.uManager as BattleUManager;

        Unit unit = bUman.spawn(cityUnitData.data.ID, pHero.hero.level);
        Attacker attacker = unit as Attacker;

        attacker.pData = pHero.hero;

        bUman.AttachArt(attacker);

        attacker.searchRadius = 9;
        attacker.team = team;

        unit.transform.parent = transform.parent;

        unit.transform.localPosition = GetRandomLocalPoint();
    }

    public virtual Vector3 GetRandomLocalPoint()
    {
        Vector3 offset = transform.parent.collider.bounds.center - transform.parent.position;
        // The offset is 0.5 to 1 on each of x and z, about 0.71 to 1.41 units from the centre,
        // tighter than the barrack's spread.
        float max = Random.Range(.5f, 1f);
        Vector3 rndPoint = new Vector3(max, 0, max);
        rndPoint = rndPoint.RotateY(Random.Range(0, 360));

        return offset + rndPoint;
    }
}
