using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// класс юнита(здания) Tower, наследует BattleBuilding
/// </summary>
public class Tower : BattleBuilding
{
    /// <summary>
    /// Цель, которую преследует юнит
    /// </summary>
    public DamageDealer target;
    public TowerMan watch;

    /// <summary>
    /// доступ к параметрам из случайного подмножества
    /// </summary>
    public TowerData data {
        get {return _data as TowerData; }
    }
    public UnitComponent unitComponent { get; protected set; }



    protected BattleUManager uManager;
    /// <summary>
    /// метод вызывается при начале жизни
    /// </summary>
    protected override void Start()
    {
        base.Start();
        uManager = Static.instance.uManager as BattleUManager;
        unitComponent = GetComponent<UnitComponent>();
        //определяем наблюдателя
        watch = GetComponentInChildren<TowerMan>();
        //узнаем его
        if (watch != null) {
            watch.myTower = this;
            watch.checkChar();
        }
    }


    /// <summary>
    /// метод, вызываемый каждый кадр
    /// </summary>
    void Update()
    {
        //если есть цель
        if(target != null)
            //выыполняем действия по атаке цели
            AttackTarget();
        else
            //ищем новую цель, поблизости
            SearchTargetByDist();
    }

    /// <summary>
    /// метод для поиска ближайшей цели
    /// </summary>
    void SearchTargetByDist()
    {
        // Searches are throttled to once a second; an attack also pushes this time forward.
        if (Time.time < lastSearchTime) {
            return;
        }
        lastSearchTime = Time.time + 1f;


        //получаем врагов для текущего юнипа
        List<DamageDealer> enemies = uManager.GetEnemies(team);
        // Only enemies within attack range qualify, and each closer one replaces the previous
        // choice, ending on the nearest.
        float minDistance = data.attackRange;

        int length = enemies.Count;
        for (int u = 0; u < length; u++)
        {
            //если расстояние меньше искомого
            float newDistance = Vector3.Distance(transform.position, enemies[u].transform.position);
            if (newDistance <= minDistance)
            {
                //закидываем дистанцию и цель
                minDistance = newDistance;
                target = enemies[u];
            }
        }

        if (target == null && watch != null) {
            watch.changeAnim(Mover.anim.stay);
        }
    }

    float lastSearchTime;
    float lastAttackTime;

    /// <summary>
    /// метод атаки текущей цели
    /// </summary>
    void AttackTarget()
    {
        // lastAttackTime holds the next allowed attack time, not the last one.
        if (Time.time < lastAttackTime) {
            return;
        }

        lastAttackTime = Time.time + data.attackSpeed;
        // The search is delayed too, so after a target is dropped the tower waits one attack
        // period before searching.
        lastSearchTime = lastAttackTime;

        //если цель выбежала из зоны видимости, то выпускаем ее из под контроля
        if(Vector3.Distance(transform.position, target.transform.position) > data.attackRange)
        {
            target = null;
            if (watch != null) {
                watch.changeAnim(Mover.anim.stay);
            }
            return;
        }

        // A tower without a watchman shoots at once; with one, the shot comes from the watchman's
        // hit animation event.
        if (watch == null) {
            createBullet(this);
        } else {
            watch.startAttack();
        }


    }

    /// <summary>
    /// Restarts the attack cooldown from now.
    /// </summary>
    public void timeCorrection()
    {
        lastAttackTime = Time.time + data.attackSpeed;
    }

    public void createBullet(Unit from)
    {
        // A ranged shooter supplies its own projectile; otherwise the tower's prefab is used.
        GameObject bulletPrefab = from.data is RangerData ? (from.data as RangerData).bulletPrefab : data.bulletPrefab;

        if (bulletPrefab.GetComponent<Bullet>() != null) {
            Bullet.Spawn(bulletPrefab.transform, from.transform.position, target, data.damage[idx], this);
        } else if (bulletPrefab.GetComponent<MagicBullet>() != null) {
            UnitTeam targetTeam = UnitTeam.Defenders;
            // Magic bullets hit the opposite team; furniture-team shooters fire none.
            if (team == UnitTeam.Defenders) {
                targetTeam = UnitTeam.Attackers;
            } else if (team == UnitTeam.Furniture) {
                return;
            }
            GameObject bulletObject = Instantiate(bulletPrefab) as GameObject;
            MagicBullet bullet = bulletObject.GetComponent<MagicBullet>();
            bullet.targetTeam = targetTeam;
            bullet.range = data.attackRange;
            bullet.value = data.damage[idx];
            bullet.transform.position = from.transform.position;
        } else {
            return;
        }

        // The sound plays only when a projectile was actually created.
        if (unitComponent && unitComponent.hasAttackSound) {
            SoundManager.Play(unitComponent.attackClipName, transform.position, 1f);
        }
    }

    public override void OnDeath()
    {
        base.OnDeath();
        if (watch != null)
            watch.OnDeath();
    }
}
