/*
 * Battle building that marks its footprint on the navigation grid at the end of its first frame
 * through Utils.ApplyNavArea, and releases that area again when it dies. On death it also shakes
 * the camera, spawns smoke, an explosion sized by island size and a ruins prefab. GetBounds
 * derives the footprint from data.size and is drawn as a blue wire cube while selected.
 */
using System.Collections;
using UnityEngine;

public class BattleBuilding : DamageDealer
{
    public BuildingData data
    {
        get { return _data as BuildingData; }
    }

    public virtual Bounds GetBounds()
    {
        // Example: size 2 at y 0 gives a box centred at y 1 that measures 2.1 by 2 by 2.1, with
        // 0.05 of extra width on each side in x and z.
        Vector3 size = new Vector3(data.size, data.size, data.size);
        Vector3 pos = transform.position;
        pos.y += size.y * 0.5f;

        size.x += 0.1f;
        size.z += 0.1f;

        return new Bounds(pos, size);
    }

   

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        StartCoroutine(ApplyOnStart());
    }

    protected virtual IEnumerator ApplyOnStart()
    {
        yield return new WaitForEndOfFrame();

        Utils.ApplyNavArea(GetBounds(), false, 0, this);
    }

    public override void OnDeath()
    {
        base.OnDeath();
        Utils.ApplyNavArea(GetBounds(), true, 0, null);

        GameCamera.SetCameraShake(50f, true, .75f);

        PoolManager.Pools["Particles"].Spawn("Smoke", transform.position, Quaternion.identity);
        PoolManager.Pools["Combat"].Spawn(data.islandSize > 1 ? "Big Building Explosion" : "Small Building Explosion", transform.position, Hash.coneUpRotation);
        // Island size 1 picks the first ruin; the index is clamped, so sizes of 0 or below use the
        // first ruin and sizes past the array use the last.
        PoolManager.Pools["Combat"].Spawn(Hash.ruinsPrefabs[Mathf.Clamp(data.islandSize - 1, 0, Hash.ruinsPrefabs.Length - 1)], transform.position, Quaternion.identity);
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Bounds b = GetBounds();
        Gizmos.DrawWireCube(b.center, b.size);
    }
}
