/*
 * Figure standing on a tower. checkChar picks human or goblin data from the scene's manager type
 * and the tower's team, then takes the chosen prefab's animator controller and attack sound. In
 * battle, Start leaves the call to Tower, which sets myTower before calling checkChar. Elsewhere
 * Start calls it itself and, in a city, also starts an idle look-around loop. Tower calls
 * startAttack to face the target and swing, and doAttack makes the tower fire from the figure's
 * position.
 */
using System.Collections;
using UnityEngine;

public class TowerMan : Mover {
    public ID asHuman;
    public ID asGoblin;

    public Tower myTower;

    public Transform up;
    public Transform side;
    public Transform down;
    protected override void Awake() {
        base.Awake();
        team = UnitTeam.Furniture;
    }

    protected override void Start() {
        base.Start();
        team = UnitTeam.Furniture;

        if (Static.instance.uManager is BattleUManager) {
            return;
        }

        checkChar();
        if (Static.instance.uManager is CityUManager) {

            StartCoroutine(watchRoutine());
        }
    }

    public void checkChar() {
            Animator anim = GetComponent<Animator>();
        System.Type type = Static.instance.uManager.GetType();
        Data data = null;

        if (type == typeof(BattleUManager)) {
            // An attackers' tower gets the human figure; defenders, furniture or no tower get the
            // goblin.
            if (myTower != null && myTower.team == UnitTeam.Attackers) {
                data = Data.GetByID((int)asHuman);
            } else {
                data = Data.GetByID((int)asGoblin);
            }
        }

        else if(type == typeof(ExploreUManager))
            data = Data.GetByID((int)asGoblin);

        else
            data = Data.GetByID((int)asHuman);

        if (data == null)
            return;

        _data = (data as UnitData);
        Serialize();

        Animator coloredAnim = this.data.prefab[0].GetComponent<Animator>();

        if (coloredAnim != null)
        {
            anim.runtimeAnimatorController = coloredAnim.runtimeAnimatorController;
            // Resets the current animation so that changeAnim does not skip stay when stay is
            // already current.
            curAnimation = Mover.anim._default;
            changeAnim(Mover.anim.stay);
        }

        UnitComponent unitComp = this.data.prefab[0].GetComponent<UnitComponent>();
        if (unitComp != null && myTower != null && myTower.unitComponent != null) {
            myTower.unitComponent.attackClipName = unitComp.attackClipName;
        }
    }

    public void startAttack() {
        CheckAnimDirection(myTower.target.transform.position);
        changeAnim(Mover.anim.hit);
    }

    public void doAttack() {
        myTower.createBullet(this);
    }

    public override void OnDeath() {
        // The ghost appears only when the figure is on screen; the base OnDeath is not called.
        if (GameCamera.ScreenContainsPoint(transform.position)) {
            PoolManager.Pools["Combat"].Spawn("Ghost", transform.position, Quaternion.identity);
        }
    }

    IEnumerator watchRoutine() {
        yield return new WaitForEndOfFrame();
        while (gameObject != null) {
            // Looks toward a random offset of up to half a unit on x and z.
            Vector3 lookThere = transform.position + new Vector3(Random.value - 0.5f, 0, Random.value - 0.5f);
            CheckAnimDirection(lookThere);
            // Integer Random.Range gives a wait of 5 to 14 seconds.
            yield return new WaitForSeconds(Random.Range(5, 15));
        }
    }

    public override void changeAnimDirection(Mover.direct dirId) {
        base.changeAnimDirection(dirId);

        // Whenever up is set, side and down must be set as well.
        if (up != null) {
            Vector3 vec;
            if (dirId == Mover.direct._up) {
                vec = up.localPosition;
            } else if (dirId == Mover.direct._side) {
                vec = side.localPosition;
            } else {
                vec = down.localPosition;
            }
            // While reverted, the anchor's x is made non-negative.
            if (revert)
                vec.x = Mathf.Abs(vec.x);
            transform.localPosition = vec;
        }
    }
}
