// Stand-in for PoolManager (Path-o-logical, the global-namespace build): pools of prefabs by name that
// reuse their instances and send OnSpawned(SpawnPool) and OnDespawned().
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public class SpawnPoolsDict
{
	readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

	public SpawnPool this[string poolName] { get { return pools[poolName]; } }

	internal void Add(SpawnPool pool) { pools[pool.poolName] = pool; }

	internal void Remove(SpawnPool pool)
	{
		SpawnPool known;
		if(pools.TryGetValue(pool.poolName, out known) && known == pool)
			pools.Remove(pool.poolName);
	}
}

/// <summary>A pool in the scene; its prefabs are set in the inspector, its name defaults to the object's.</summary>
public class SpawnPool : MonoBehaviour
{
	public string poolName = "";
	public List<Transform> prefabs = new List<Transform>();

	readonly Dictionary<Transform, Stack<Transform>> despawned = new Dictionary<Transform, Stack<Transform>>();
	readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();

	void Awake()
	{
		if(string.IsNullOrEmpty(poolName))
			poolName = name;
		PoolManager.Pools.Add(this);
	}

	void OnDestroy()
	{
		PoolManager.Pools.Remove(this);
	}

	public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
	{
		Transform prefab = prefabs.Find(p => p != null && p.name == prefabName);
		if(prefab == null)
		{
			Debug.LogError("SpawnPool " + poolName + ": no prefab named '" + prefabName + "'");
			return null;
		}
		return Spawn(prefab, pos, rot);
	}

	public Transform Spawn(Transform prefab)
	{
		return Spawn(prefab, prefab.position, prefab.rotation);
	}

	/// <summary>Reuses a despawned instance of the prefab where there is one.</summary>
	public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
	{
		Stack<Transform> free;
		Transform inst = null;
		if(despawned.TryGetValue(prefab, out free))
		{
			while(free.Count > 0 && inst == null)
				inst = free.Pop();
		}
		if(inst == null)
		{
			inst = (Transform)Instantiate(prefab, pos, rot);
			inst.name = prefab.name;
			prefabOf[inst] = prefab;
		}
		inst.parent = transform;
		inst.position = pos;
		inst.rotation = rot;
		inst.gameObject.SetActive(true);
		Broadcast(inst, "OnSpawned", this);
		return inst;
	}

	public void Despawn(Transform instance)
	{
		Transform prefab;
		// In this stub, an instance the pool did not spawn is ignored with no message, while
		// PoolManager's SpawnPool logs an error saying the instance was not found in the pool.
		if(instance == null || !prefabOf.TryGetValue(instance, out prefab) || !instance.gameObject.activeSelf)
			return;
		Broadcast(instance, "OnDespawned", null);
		instance.gameObject.SetActive(false);
		if(!despawned.ContainsKey(prefab))
			despawned[prefab] = new Stack<Transform>();
		despawned[prefab].Push(instance);
	}

	public void Despawn(Transform instance, float seconds)
	{
		StartCoroutine(DespawnLater(instance, seconds));
	}

	IEnumerator DespawnLater(Transform instance, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		Despawn(instance);
	}

	static void Broadcast(Transform t, string message, object value)
	{
		if(value == null)
			t.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		else
			t.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		foreach(Transform child in t)
			Broadcast(child, message, value);
	}
}
