/*
 * Keeps the prop alive until its legacy animation stops, checking every half second.
 */
using System.Collections;
using UnityEngine;

public class SpawnableAnimatedProp : SpawnableProp {
    protected override IEnumerator DurationRoutine()
    {
        while (animation.isPlaying)
            yield return new WaitForSeconds(0.5f);
    }
}
