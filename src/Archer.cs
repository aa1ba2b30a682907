/*
 * An attacker that fires bullets instead of striking directly, and that prefers the nearest enemy
 * within its attack range over the path-based search of its base class.
 */
using System.Collections.Generic;

using UnityEngine;

public class Archer : Attacker {
    public RangerData data {
        get { return _data as RangerData; }
    }

    protected override void Start() {
        base.Start();
        
    }
    public override void doAttack() {
        if (!isAttacking) return;

        isAttacking = false;

        if (unitComponent && unitComponent.hasAttackSound) {
            SoundManager.Play(unitComponent.attackClipName, transform.position, 1.0f);
        }

        // Damage is fixed when the bullet spawns: the per-level base damage plus the damage
        // modifier, carried by the bullet to the target.
        Bullet.Spawn(data.bulletPrefab.transform, transform.position, target, data.damage[idx] + mod[MOD_DMG], this);
    }

    public override void CheckPath(Vector3 position) {
        if (uManager != null) {
            DamageDealer closeTarget = SearchTargetByDist();

            if (closeTarget != null && closeTarget != target) {
                SetTarget(closeTarget);
                // Re-aims the route at the new target plus the current attack offset.
                position = targetTrans.position + attackOffset;
            }
        }

        base.CheckPath(position);
    }

    DamageDealer SearchTargetByDist() {
        List<DamageDealer> searchTargets = uManager.GetEnemies(team);

        // Starting the minimum at attack range means only enemies in range qualify; with range 5
        // and enemies at 3 and 6, the one at 3 wins, and null comes back if none is within 5.
        float minDist = data.attackRange;
        DamageDealer closeTarget = null;
        for (int i = 0; i < searchTargets.Count; i++) {
            float dist = Vector3.Distance(trans.position, searchTargets[i].transform.position);
            if (dist <= minDist) {
                minDist = dist;
                closeTarget = searchTargets[i];
            }
        }

        return closeTarget;
    }

    public override void SearchTarget() {
        DamageDealer closeTarget = SearchTargetByDist();

        if (closeTarget != null) {
            SetTarget(closeTarget);
            return;

        } else {

            base.SearchTarget();
        }
    }
}
