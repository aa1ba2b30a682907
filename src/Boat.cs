/*
 * Boat that moves itself onto the grid next to the nearest navigation node. It then spawns, as its
 * children, the units of the barrack or hero camp record it carries, inside its footprint, and
 * each attacker defends the boat's centre. Spawned units are collected in dds, so GoBattle can
 * later enable them all and shake the camera. Helpers rebuild the graph over the footprint, mark
 * footprint nodes walkable, or find the nearest position along one axis that puts the boat's edge
 * on a walkable node.
 */
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.Util;
using UnityEngine;
using System.Collections;
using System;

public class Boat : MonoBehaviour
{
    /// <summary>
    /// Every unit spawned by this boat; GoBattle enables each entry still alive.
    /// </summary>
    protected List<DamageDealer> dds = new List<DamageDealer>();
    /// <summary>
    /// Local footprint: a cube of side size whose x and z run from 0 to size, so its centre is
    /// (size/2, 0, size/2).
    /// </summary>
    protected Bounds bounds;

    public float size = 4;
    public bool withSphere = true;
    /// <summary>
    /// SpawnUnits spawns the stacks of a PBarrack record or the hero of a PHeroCamp record.
    /// </summary>
    public PBuilding barrack;

    public GameObject portalPrefab;
    
    protected Vector3 movedPos;
    protected bool move;

    protected Player player;
    protected BattleUManager uManager;

    protected void Awake()
    {
        player = Static.instance.Player;
        uManager = Static.instance.uManager as BattleUManager;
    }

    /// <summary>
    /// Looks up the graph node nearest the footprint's world centre and places the footprint beside
    /// it on the axis with the larger gap, centred on the node along the other axis. Example: size
    /// 4, centre (10, 0, 10) and node (15, 0, 11). The x gap of 5 beats the z gap of 1 and the node
    /// is on the +x side, so x becomes 15 - 4 = 11 and z becomes 11 - 2 = 9. The footprint then
    /// spans x 11 to 15.
    /// </summary>
    void GoToNearest()
    {
        NNInfo nearest = AstarPath.active.GetNearest(transform.position + bounds.center, NNConstraint.Default);

        Vector3 closestPoint = (Vector3)nearest.node.position;
        Vector3 finalPoint = closestPoint;

        if (Mathf.Abs(closestPoint.x - (transform.position.x + bounds.center.x)) > Mathf.Abs(closestPoint.z - (transform.position.z + bounds.center.z)))
        {
            if (closestPoint.x > transform.position.x + bounds.center.x)
            {
                finalPoint.x = closestPoint.x - bounds.size.x;
            }

            finalPoint.z -= bounds.extents.z;
        }
        else
        {
            if (closestPoint.z > transform.position.z + bounds.center.z)
            {
                finalPoint.z = closestPoint.z - bounds.size.z;
            }

            finalPoint.x -= bounds.extents.x;
        }

        // Position snaps to whole units on x and z, and y is forced to 0.
        transform.position = new Vector3(Mathf.RoundToInt(finalPoint.x), 0, Mathf.RoundToInt(finalPoint.z));
    }

    void Start()
    {
        bounds = new Bounds(new Vector3(size / 2, 0, size / 2), new Vector3(size, size, size));

        Vector3 offset = new Vector3(bounds.extents.x, 0, bounds.extents.z);
        // Shifting back by the extents makes the footprint centre land where the boat's origin was
        // placed.
        transform.position -= offset;

        GoToNearest();
        // The second pass looks up the nearest node again, from the centre the first pass
        // produced.
        GoToNearest();

        StartCoroutine(SpawnUnits());
    }
    /// <summary>
    /// The optional sphere grows from 0.1 to its prefab scale over 0.5 s, 2 units above the
    /// footprint centre. The boat itself drops 2 units and bounces back up to its position over 1
    /// s.
    /// </summary>
    protected void SpawnEffect()
    {
        if (withSphere)
        {
            PrefabData pData = Data.GetByID(96) as PrefabData;
            GameObject newSphere = Instantiate(pData.prefab) as GameObject;

            newSphere.transform.position = transform.position + bounds.center + new Vector3(0, 2f, 0);
            // The prefab's own scale is read before shrinking, so the tween returns to it.
            Vector3 newScale = newSphere.transform.localScale;
            newSphere.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

            TweenScale.Begin(newSphere, 0.5f, newScale);
        }

        Vector3 pos = transform.position;
        transform.position = transform.position - new Vector3(0, 2, 0);
        TweenPosition.Begin(gameObject, 1f, pos).method = UITweener.Method.BounceIn;
    }
      
    /// <summary>
    /// Barrack units appear one every 0.75 s. A hero from a hero camp record is spawned at once,
    /// with no wait.
    /// </summary>
    protected virtual IEnumerator SpawnUnits()
    {
        if (barrack is PBarrack)
        {
            foreach (var stack in (barrack as PBarrack).units)
            {
                CityUnitData uData = Data.GetByID(stack.id) as CityUnitData;
                // Units that fall while the boat lands lower the stack's amount.
                int amount = stack.amount;

                for (int i = 0; i < amount; i++)
                {
                    // The cap check breaks only this stack's loop, so each later stack checks
                    // again and can still spawn if the population has dropped during the waits.
                    if (uManager.barrackPopulation >= uManager.maxBarrackPopulation) break;

                    Unit unit = uManager.spawn(uData.data.ID, stack.level);
                    Attacker attacker = unit as Attacker;
                                        
                    attacker.pData = stack;
                    attacker.resourceType = uData.resourceType;
                    attacker.defendPoint = transform.position + bounds.center;
                    attacker.searchRadius = 9;
                    attacker.team = UnitTeam.Attackers;

                    unit.transform.parent = transform;
                    // Units scatter within the middle 65% of the footprint on x and z; with size 4
                    // that is up to 1.3 units from the centre.
                    unit.transform.localPosition = bounds.center + new Vector3(UnityEngine.Random.Range(-bounds.extents.x, bounds.extents.x) * 0.65f, 0, UnityEngine.Random.Range(-bounds.extents.z, bounds.extents.z) * 0.65f);
                    
                    dds.Add(unit as DamageDealer);

                    yield return new WaitForSeconds(.75f);
                }
            }
        }

        // A barrack record yields a null hero here, so only a hero camp spawns a hero.
        PHero hero = barrack is PHeroCamp ? (barrack as PHeroCamp).hero : null;
        if (hero != null)
        {
            CityUnitData uData = Data.GetByID(hero.id) as CityUnitData;

            Unit unit = uManager.spawn(uData.data.ID, hero.level);
            Attacker attacker = unit as Attacker;

            attacker.pData = hero;
            uManager.AttachArt(attacker);
            attacker.defendPoint = transform.position + bounds.center;
            attacker.searchRadius = 9;
            attacker.team = UnitTeam.Attackers;

            unit.transform.parent = transform;
            // The hero stands at a fixed spot, 0.25 toward the footprint's min corner on x and z.
            unit.transform.localPosition = bounds.center + new Vector3(-0.25f, 0, -0.25f);

            dds.Add(unit as DamageDealer);
        }
    }

    protected void GoBattle()
    {
        foreach (var dd in dds)
        {
            // Destroyed units compare equal to null in Unity and are skipped.
            if (dd != null) 
            {
                dd.enabled = true;
            }
        }

        GameCamera.SetCameraShake(15f, true, .5f);
    }

    protected void UpdateNav()
    {
        Bounds newBounds = bounds;
        newBounds.center = newBounds.center + transform.position;
        // The area is shrunk by 1 on each axis, half a unit per side; with size 4 the rebuilt box
        // is 3 by 3 by 3 around the world centre.
        newBounds.size -= Vector3.one;

        AstarPath.active.UpdateGraphs(newBounds);
    }

    /// <summary>
    /// Marks every grid node inside the footprint, placed at pos, as walkable without rebuilding
    /// the graph. The node list is taken from a pool and handed back afterwards, so it must not be
    /// kept.
    /// </summary>
    protected void UpdateWalk(Vector3 pos)
    {
        Bounds newBounds = bounds;
        newBounds.center = newBounds.center + pos;

        GridGraph gridGraph = AstarPath.active.astarData.gridGraph;
        List<GraphNode> nodes = gridGraph.GetNodesInArea(newBounds);

        foreach (GraphNode gnode in nodes)
        {
            gnode.Walkable = true;
        }

        ListPool<GraphNode>.Release(nodes);
    }
    
    /// <summary>
    /// Searches a strip across the whole grid along axisId, as thick as the footprint on the other
    /// axis, for the walkable node nearest the boat along axisId.
    /// </summary>
    private Vector3 GetAvaliblePos(int axisId)
    {
        GridGraph gridGraph = AstarPath.active.astarData.gridGraph;

        // The boat position is converted to Int3 so it compares in the same units as node
        // positions.
        Int3 curIntPos = (Int3)transform.position;

        // axisId 0 is x and 2 is z; the other axis fixes the strip's position and thickness.
        int otherId = axisId == 0 ? 2 : 0;

        Vector3 workCenter = gridGraph.center;
        workCenter[otherId] = transform.position[otherId] + bounds.center[otherId];
        
        Vector3 size = new Vector3(gridGraph.Width * gridGraph.nodeSize, 1, gridGraph.Depth * gridGraph.nodeSize);
        size[otherId] = bounds.size[otherId];

        Bounds bnd = new Bounds(workCenter, size);

        int min = int.MaxValue;
        int minId = -1;

        List<GraphNode> nodes = gridGraph.GetNodesInArea(bnd);

        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].Walkable)
            {
                int delta = Mathf.Abs(curIntPos[axisId] - nodes[i].position[axisId]);

                if (delta < min)
                {
                    min = delta;
                    minId = i;
                }
            }
        }

        Vector3 point = transform.position;

        // With no walkable node in the strip, the current position is returned unchanged.
        if (minId >= 0)
        {
            Vector3 outPoint = (Vector3)nodes[minId].position;
            // The footprint ends at the node, on the side the boat is on. Example: size 4 at x 20
            // with a node at x 12 gives 12 - 0 = 12; a node at x 30 gives 30 - 4 = 26.
            point[axisId] = outPoint[axisId] - (transform.position[axisId] > outPoint[axisId] ? bounds.min[axisId] : bounds.max[axisId]);
        }

        return point;
    }
}
