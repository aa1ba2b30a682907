/*
 * A camp building that creates a hero profile with a six-slot bag and keeps one spawned hero unit
 * wandering near it, replaced on load and when construction finishes.
 */
using UnityEngine;

public class HeroCamp : CityBuilding {
    Unit population;
    
    public PHeroCamp pData {
        get { return _pData as PHeroCamp; }
    }

    override protected void createProfile() {
        PHeroCamp p;
        _pData = p = new PHeroCamp();
        p.hero = new PHero();
        p.hero.bag.art = new PArt[6];

        var camps = PItem.GetAll<PHeroCamp>();
        
        // When at most one camp profile exists the id is 84; otherwise it is whichever of 84 and
        // 85 the first listed camp does not hold.
        if (camps.Count <= 1) {
            p.hero.id = 84;
        } else {
            if (camps[0].hero.id == 84) {
                p.hero.id = 85;
            } else {
                p.hero.id = 84;
            }
        }
    }

    protected override void OnLoaded() {
        base.OnLoaded();
        Repopulate();
    }

    public override void OnConstructionFinished() {
        base.OnConstructionFinished();
        Repopulate();
    }

    public void InitialPopulate() {
        if (pData == null || pData.hero == null) return;
        Populate(pData.hero.id);
    }

    public void Repopulate() {
        if (population) {
            // Destroys the previous hero unit first so only one remains.
            Destroy(population.gameObject);
        }

        InitialPopulate();
    }

    public void Populate(int id) {
        Unit u = Static.instance.uManager.spawn(id, 0, false, true);

        UnitComponent uc = u.GetComponent<UnitComponent>();
        if (uc) {
            uc.ToggleRendererToDefault();
        }

        population = u;
        u.transform.parent = transform.parent;
        u.transform.localPosition = GetRandomLocalPoint();
        (u as CityMover).Set(this, true, 2f, 10f);
    }

    public override Vector3 GetRandomLocalPoint() {
        Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
        // Tighter than the base version: up to 1 unit per axis from the centre, in a random
        // direction.
        float offset = Random.Range(0f, 1f);
        Vector3 inc = new Vector3(offset, 0, offset);
        inc = BattlesExtension.RotateY(inc, Random.Range(0, 360));
        return center + inc;
    }
}
