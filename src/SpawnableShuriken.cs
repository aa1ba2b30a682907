/*
 * Pooled particle effect that lasts while its particle system, children included, is alive, and
 * that can be pinned to a target's position and rotation.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class SpawnableShuriken : SpawnableProp {

    private bool alive;

    Transform target = null;

    protected override void OnSpawned(SpawnPool spawnPool)
    {
        base.OnSpawned(spawnPool);
        alive = true;

        StartCoroutine(ExpireRoutine());
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();
        // Clear(true) also empties child systems, so a reused shuriken starts without old
        // particles.
        particleSystem.Clear(true);
        alive = false;
        target = null;
    }

    public void SetTarget(Transform target) {
        this.target = target;
        StartCoroutine(FollowTarget());
    }

    private IEnumerator FollowTarget() {
        // Stops once the shuriken is despawned or the target is destroyed, since a destroyed
        // Transform tests false.
        while (alive && target) {
            transform.position = target.position;
            transform.rotation = target.rotation;

            yield return null;
        }
    }

    protected override IEnumerator DurationRoutine()
    {
        while (particleSystem.IsAlive(true))
            yield return new WaitForSeconds(0.5f);
    }
}
