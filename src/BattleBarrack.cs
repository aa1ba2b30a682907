/*
 * On start, spawns one attacker for each unit counted in every stack of the barrack's saved
 * record, giving it the building's team, the stack as its data and the barrack position as its
 * defend point. Each attacker is then placed at a random spot around the centre of the parent's
 * collider. A record that is not a PBarrack spawns nothing.
 */
using UnityEngine;

public class BattleBarrack : BattleBuilding
{
    protected override void Start()
    {
        base.Start();

        InitialPopulate();
    }

    public void InitialPopulate()
    {
        PBarrack bBarrack = pData as PBarrack;

        if (bBarrack == null) return;

        foreach (var stack in bBarrack.units)
        {
            for (int i = 0; i < stack.amount; i++)
            {
                PopulateBarrack(stack);
            }
        }
    }

    public void PopulateBarrack(PUnitStack stack)
    {
        CityUnitData cityUnitData = Data.GetByID(stack.id) as CityUnitData;

        Unit unit = Static.instance.uManager.spawn(cityUnitData.data.ID, stack.level);
        Attacker attacker = unit as Attacker;

        attacker.team = team;
        // Every attacker from one stack gets the same stack object as its data.
        attacker.pData = stack;

        attacker.defendPoint = transform.position;
        attacker.searchRadius = 11;

        unit.transform.parent = transform.parent;
        unit.transform.localPosition = GetRandomLocalPoint();
    }

    public virtual Vector3 GetRandomLocalPoint()
    {
        Vector3 offset = transform.parent.collider.bounds.center - transform.parent.position;
        // The offset is (max, 0, max), so its distance from the collider centre is max times 1.41,
        // about 1.41 to 2.33 units. RotateY is then given a random whole angle from 0 to 359.
        float max = Random.Range(1f, 1.65f);
        Vector3 rndPoint = new Vector3(max, 0, max);
        rndPoint = rndPoint.RotateY(Random.Range(0, 360));

        return offset + rndPoint;
    }
}
