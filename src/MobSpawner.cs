/*
 * Spawns units for a caster on a timer. Awake starts spawnLoop, which waits spawnInterval seconds
 * between checks for as long as the caster exists and is not dead. On a check where the caster is
 * enabled and has enemies, it hooks spawn into the caster animation's onCast and plays that
 * animation. spawn then creates a random unit on the caster's team and announces it through
 * onNewSpawn. When the caster dies or is gone, both callbacks are cleared and the component
 * removes itself.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Класс заклинания "Спавнер Мобов"
/// </summary>
public class MobSpawner : MonoBehaviour
{
    // Event for new unit
    public delegate void UnitSpawnEvent(DamageDealer newBorn);
    public UnitSpawnEvent onNewSpawn;
    // Кастер, использовавший скилл
    public DamageDealer spawnCaster;
    // Анимация
    public CinematicAnim casterAnimation;
    // Префаб партиклей спавна
    public GameObject spawnParticlesPrefab;
    // Интервал спавна
    public float spawnInterval;
    // Перечень существ, для спавна
    public ID[] unitsToSpawn;

    // Use this for initialization
    void Awake()
    {
        StartCoroutine(spawnLoop());
    }

    IEnumerator spawnLoop()
    {
        yield return new WaitForSeconds(spawnInterval);

        while(spawnCaster != null && !spawnCaster.dead)
        {
            // A skipped check still waits a full interval before the next one.
            if (spawnCaster.enabled && (Static.instance.uManager as BattleUManager).GetEnemies(spawnCaster.team).Count > 0)
                getReady();
       yield return new WaitForSeconds(spawnInterval);
        }
        if (casterAnimation != null)
            casterAnimation.onCast = null;
        onNewSpawn = null;
        // Destroys only this component, not its game object.
        Destroy(this);
    }

    void getReady()
    {
        casterAnimation.onCast = spawn;
        casterAnimation.Play();
    }

    void spawn()
    {
        // Integer Random.Range excludes the upper bound, so with three entries the index is 0, 1
        // or 2.
        ID type = unitsToSpawn[Random.Range(0, unitsToSpawn.Length)];
        Attacker unit = Static.instance.uManager.spawn((int)type, 1, false, true) as Attacker;
        unit.team = spawnCaster.team;
        unit.transform.position = spawnParticlesPrefab.transform.position;
        // Trolls carry 5 stone, orcs and shamans 10 gold, and every other type 5 gold.
        if (type == ID.Troll) {
            unit.resourceType = ResourceType.Stone;
            unit.amount = 5;
        } else {
            unit.resourceType = ResourceType.Gold;
            if (type == ID.Orc || type == ID.Shaman) {
                unit.amount = 10;
            } else {
                unit.amount = 5;
            }
        }

        if (onNewSpawn != null)
            onNewSpawn(unit);

        GameObject spawnParticles = Instantiate(spawnParticlesPrefab) as GameObject;
        spawnParticles.transform.position = spawnParticlesPrefab.transform.position;
        spawnParticles.SetActive(true);
    }
}
