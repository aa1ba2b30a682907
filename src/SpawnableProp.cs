/*
 * Base for pooled props: OnSpawned records the owning pool, and ExpireRoutine waits for
 * DurationRoutine and then returns the object to that pool. The default duration is one frame.
 */
using System.Collections;
using UnityEngine;

public class SpawnableProp : MonoBehaviour {

    protected SpawnPool pool;

    protected virtual void OnSpawned(SpawnPool pool)
    {
        this.pool = pool;
    }

    protected virtual void OnDespawned()
    {
    }

    void OnLevelWasLoaded()
    {
        Despawn();
    }

    protected virtual void Despawn()
    {
        // A prop that was never spawned through a pool is left in place.
        if (pool == null) return;
        pool.Despawn(transform);
        transform.parent = pool.transform;
    }

    protected virtual IEnumerator ExpireRoutine()
    {
        yield return StartCoroutine(DurationRoutine());

        Despawn();
    }

    protected virtual IEnumerator DurationRoutine()
    {
        yield return null;
    }
}
