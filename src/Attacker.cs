/*
 * Drives a fighting unit each frame. It waits out its attack cooldown, then attacks, or jumps over
 * a friendly wall, once the target is in reach; it repaths toward the target at most once a second
 * and otherwise searches for enemies. Search and path requests are asynchronous: OnPathFound and
 * OnPathCalc later set the target, the route in movePath and the attack offset. curPoint indexes
 * movePath, and lastAttackTime also acts as a busy-until time that StopUnit can push forward.
 */
using System.Collections.Generic;

using UnityEngine;

using Pathfinding;

public class Attacker : Mover {

    public Vector3? defendPoint;
    public Transform defendObject;

    public float searchRadius = float.MaxValue;

    protected float lastCheckPathTime;
    protected float lastAttackTime;
    protected float lastSearchTime;

    protected int curPoint;

    protected List<DamageDealer> searchTargets = new List<DamageDealer>();

    public DamageDealer target;
    protected Transform targetTrans;
    protected Vector3 attackOffset;
    protected float randomFactor;
    protected Bounds? targetBounds;

    public ResourceType resourceType;
    public int amount;

    protected BattleUManager uManager;

    public List<Vector3> movePath = new List<Vector3>();

    protected bool isJumping;
    protected Vector3 startJumpPoint;

    public bool isAttacking;

    protected Vector3 spawnPoint;

    protected override void Start() {
        base.Start();
        
        uManager = Static.instance.uManager as BattleUManager;
        spawnPoint = trans.position;

        // Seeds the route with the spawn point so movePath[curPoint] is valid before any path
        // arrives.
        movePath.Add(spawnPoint);

        if (defendPoint == null && defendObject != null) {
            defendPoint = defendObject.position;
        }
    }

    protected virtual void Update() {
        // While jumping, the unit only moves toward movePath[0] and ends the jump within 0.1 units
        // (squared 0.01).
        if (isJumping) {
            if ((trans.position - movePath[0]).sqrMagnitude < 0.01f) {
                isJumping = false;
            } else {
                JumpTo(movePath[0], startJumpPoint);
            }
            
            return;
        }

        if (Time.time < lastAttackTime) return;
    
        if (target != null) {

            Vector3 position = targetTrans.position + attackOffset;
            float distance = Vector3.Distance(trans.position, position);

            // A unit that is not walking gets 0.25 extra reach so small target moves don't restart
            // its walk; with range 1, a distance of 1.2 triggers an attack only when it is not
            // walking.
            if (distance <= data.attackRange || (curAnimation != anim.walk && distance <= data.attackRange + 0.25f)) {
                // A wall of the unit's own team is jumped over rather than attacked.
                if (target as Wall && target.team == team) {
                    JumpTarget();
                } else {
                    AttackTarget();
                }

                return;

            } else if (Time.time >= lastCheckPathTime) {
                // Limits path requests to one per second while the target is out of reach.
                lastCheckPathTime = Time.time + 1.0f;
                CheckPath(position);
            }  
        } else {
            SearchTarget();
        }
        
        // A waypoint counts as reached within about 0.32 units (squared 0.1).
        if ((trans.position - movePath[curPoint]).sqrMagnitude < 0.1f) {
            nextMovePoint();
        } else {
            MoveTo(movePath[curPoint]);
        }
    }

    public virtual void CheckPath(Vector3 position) {
        ABPath path = ABPath.Construct(transform.position, position, OnPathCalc);
        AstarPath.StartPath(path);
    }

    void nextMovePoint() {
        if (curPoint < movePath.Count - 1) {
            curPoint ++;
            CheckAnimDirection(movePath[curPoint]);
        } else {
            changeAnim(anim.stay);
        }
    }

    private void OnPathCalc(Path p) {
        if (this == null) return;

        // Goes over inner nodes only; a wall on the way that is farther than attack range from the
        // target, or any wall on the way with no target, becomes the new target.
        for (int i = p.path.Count - 2, j = 1; j < i; j++) {
            // A wall within attack range of the current target is not taken as the new target;
            // with no target, the first such wall is.
            if (p.path[j].unit as Wall && (target == null || Vector3.Distance(p.path[j].unit.transform.position, targetTrans.position) > data.attackRange)) {
                SetTarget(p.path[j].unit as DamageDealer);
                break;
            }
        }

        // A smoothed path starts at the unit's own position, so walking begins at index 1, and its
        // last point is replaced by the exact requested end point.
        if (p.vectorPath.Count > 1) {
            ABPath thisPath = p as ABPath;
            Modify.Funnel(p);

            movePath = p.vectorPath;
            movePath[movePath.Count - 1] = thisPath.endPoint;

            curPoint = 1;
        } else {
            // With one point or none, the current position is appended so movePath[curPoint] stays
            // valid.
            movePath = p.vectorPath;
            movePath.Add(trans.position);
            curPoint = 0;
        }

        if (targetBounds != null) {
            // The displaced point depends on the unit's position and the randomFactor drawn in
            // SetTarget, so repaths to one building keep a consistent spot.
            attackOffset = GeomUtil.GetDisplacedPoint(transform.position, targetBounds.Value, randomFactor);
        } else if (target != null) {
            // For other targets the offset is 0.4 units from the target toward the unit, turned by
            // a random whole angle from -30 to 29 degrees around the vertical axis.
            attackOffset = Quaternion.Euler(0, Random.Range(-30, 30), 0) * ((transform.position - target.transform.position).normalized * 0.4f);
        } else {
            attackOffset = Vector3.zero;
        }

        CheckAnimDirection(movePath[curPoint]);
    }

    public virtual void SearchTarget() {
        if (Time.time < lastSearchTime) return;
        // Searches run at most once per second; AttackTarget and StopUnit push this time further
        // out.
        lastSearchTime = Time.time + 1.0f;

        searchTargets = uManager.GetEnemies(team);

        Vector3 defendPos = defendPoint != null ? defendPoint.Value : transform.position;

        // Drops enemies farther than searchRadius from the defend point, or from the unit when
        // none is set; the i-- keeps the index on the element shifted into the removed slot.
        for (int i = 0; i < searchTargets.Count; i++) {
            if (Vector3.Distance(defendPos, searchTargets[i].transform.position) > searchRadius) {
                searchTargets.RemoveAt(i);
                i--;
            }
        }

        if (searchTargets.Count > 0) {
            Vector3[] points = new Vector3[searchTargets.Count];

            for (int i = 0; i < searchTargets.Count; i++) {
                points[i] = searchTargets[i].transform.position;
            }

            MultiTargetPath path = MultiTargetPath.Construct(trans.position, points, null, OnPathFound);
            // With pathsForAll off, the search stops at the first target reached, whose index is
            // reported as chosenTarget.
            path.pathsForAll = false;
            AstarPath.StartPath(path);

            // The unit holds position until a target is picked and a later CheckPath from Update
            // builds the route.
            movePath.Clear();
            movePath.Add(trans.position);
            curPoint = 0;

        } else if ((trans.position - spawnPoint).sqrMagnitude > 0.1f) {
            CheckPath(spawnPoint);
        }
    }
    /// <summary>
    /// Caches the target's transform, its bounds when it is a BattleBuilding (null otherwise), and
    /// a fresh random factor that OnPathCalc uses for the attack offset.
    /// </summary>
    public virtual void SetTarget(DamageDealer targ) {
        target = targ;
        targetTrans = targ.transform;

        BattleBuilding bb = targ as BattleBuilding;
        if (bb != null) {
            targetBounds = bb.GetBounds();
        } else {
            targetBounds = null;
        }

        randomFactor = UnityEngine.Random.value;
    }

    void OnPathFound(Path p) {
        // The callback can arrive after the unit is destroyed; Unity's overloaded null check
        // catches that.
        if (this == null) return;

        MultiTargetPath multiPath = p as MultiTargetPath;
        // chosenTarget indexes searchTargets, so the list must stay unchanged between StartPath
        // and this callback; it is cleared afterwards.
        if (multiPath.chosenTarget >= 0 && searchTargets[multiPath.chosenTarget] != null) {
            SetTarget(searchTargets[multiPath.chosenTarget]);
        }

        searchTargets.Clear();
    }

    public override void TakeDamage(int damageTaken, DamageDealer from) {
        base.TakeDamage(damageTaken, from);

        if (from == null || from == target) return;

        // Switches to the attacker when there is no target, when the attacker is nearer than the
        // target, or when the target's exact type is BattleBuilding or LootableBuilding
        // (subclasses do not match).
        if (target == null || 
                Vector3.Distance(trans.position, from.transform.position) < Vector3.Distance(trans.position, targetTrans.position) || 
                target.GetType() == typeof(BattleBuilding) || 
                target.GetType() == typeof(LootableBuilding)) {
            SetTarget(from);
        }
    }

    /// <summary>
    /// Needs targetBounds, which SetTarget sets only for BattleBuilding targets; clearing the
    /// target makes the unit search again once it lands.
    /// </summary>
    protected void JumpTarget() {
        isJumping = true;
        movePath.Clear();
        movePath.Add(trans.position.RevertClosestPoint(targetBounds.Value));
        curPoint = 0;
        startJumpPoint = trans.position;
        target = null;
    }

    /// <summary>
    /// Only starts the swing; doAttack applies the damage later and acts only while isAttacking is
    /// set.
    /// </summary>
    protected virtual void AttackTarget() {
        if (Time.time < lastAttackTime) return;

        lastAttackTime = Time.time + data.attackSpeed;
        lastSearchTime = lastAttackTime;

        CheckAnimDirection(target.transform.position);
        changeAnim(anim.hit);
        isAttacking = true;
    }

    public virtual void StopUnit(float delay) {
        if (data.ID == 112) return;

        // During a swing the delay is added to the current cooldown; otherwise it counts from now.
        lastAttackTime = curAnimation == anim.hit ? lastAttackTime + delay : Time.time + delay;
        lastSearchTime = lastAttackTime;
        changeAnim(anim.stay);

        isAttacking = false;
    }

    public virtual void doAttack() {
        if (!isAttacking) return;

        isAttacking = false;

        if (unitComponent && unitComponent.hasAttackSound) {
            SoundManager.Play(unitComponent.attackClipName, transform.position, 1.0f);
        }

        // The attack sound still plays when the target is already gone.
        if (!target) return;
        
        target.TakeDamage(data.damage[idx] + mod[MOD_DMG] , this);
    }

    public override void OnDeath() {
        base.OnDeath();
        // Do not spawn anything if it's not in a camera frame
        if (!GameCamera.ScreenContainsPoint(transform.position)) return;
        
        PoolManager.Pools["Combat"].Spawn("Grave", transform.position, Quaternion.identity);
        PoolManager.Pools["Particles"].Spawn("Grave Dust", transform.position, Quaternion.identity);
        PoolManager.Pools["Combat"].Spawn("Ghost", transform.position, Quaternion.identity);
    }
}
