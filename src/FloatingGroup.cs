/*
 * Pool for a single prefab: list holds every instance ever created, active or not, and binds maps
 * each owner to the instance it currently shows.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloatingGroup {
    public Transform prefab;
    public List<FloatingElement> list = new List<FloatingElement>();
    public Dictionary<MonoBehaviour, FloatingElement> binds = new Dictionary<MonoBehaviour, FloatingElement>();

    public FloatingGroup(Transform prefab) {
        this.prefab = prefab;
    }
}
