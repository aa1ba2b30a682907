/*
 * Picks each wall segment's sprite from its neighbours. The first wall to start, guarded by a
 * static flag, waits until the end of the frame, clears the unit binding on every grid node within
 * the scene bounds, and binds each wall to its nav area again. Every wall then looks one unit
 * toward -z and -x for another CityWall. Drag, construction and upgrade hooks rerun this so that
 * changes reach adjacent walls.
 */
using System.Collections;

using UnityEngine;

using Pathfinding;

public class CityWall : CityBuilding {
    private static bool initialized;

    int _wallOrient;

    IEnumerator Start() {
        if (initialized) {
            yield break;
        }
        
        initialized = true;

        yield return new WaitForEndOfFrame();

        UpdateAllWalls();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Resets the flag so the next wall to start runs the full update again.
        initialized = false;
    }

    static void RefreshBindings() {
        GridGraph graph = AstarPath.active.astarData.gridGraph;

        var nodes = graph.GetNodesInArea(Static.sceneBounds);
        
        foreach (GraphNode node in nodes) {
            node.unit = null;
        }

        var walls = PItem.GetAll<PBuilding>().FindAll(b => b.id == (int)ID.CityWall);
         
        foreach (PBuilding w in walls) {
            CityWall wall = w.unit as CityWall;
            Utils.ApplyNavArea(wall.transform.parent.collider.bounds, wall);
        }
    }

    public static void UpdateAllWalls() {
        RefreshBindings();
       
        var walls = PItem.GetAll<PBuilding>().FindAll(b => b.id == (int)ID.CityWall);

        foreach (PBuilding w in walls) {
            CityWall wall = w.unit as CityWall;
            wall.ChangeNeighbors();
        }
    }

    public override void OnConstructionFinished() {
        Init();
        UpdateAllWalls();
    }

    public override void OnUpgradeFinished() {
        Init();
        // Assigning the value again picks the sprite for the new level.
        wallOrient = wallOrient;
    }

    public override void OnDragFinished() {
        StartCoroutine(OnDragFinishedRoutine());
    }

    IEnumerator OnDragFinishedRoutine() {
        // Defers the rebuild until the end of the frame.
        yield return new WaitForEndOfFrame();
        UpdateAllWalls();
    }

    public override void OnDragProgress(bool allow = true) {
        UpdateAllWalls();
    }

    public WallData data {
        get { return (_data as CityBuildingData).data as WallData; }
    }

    public WallOrient wallOrient {
        get { return (WallOrient)_wallOrient; }
        set {
            _wallOrient = (int)value;            

            if (_wallOrient < 0 || _wallOrient >= data.sprites.Count) {
                _wallOrient = 4 * idx;
            }

            SpriteRenderer mainBuilding = transform.GetChild(0).GetComponent<SpriteRenderer>();
            // Sprites come in groups of four per level, orient + 4*idx; a wall with only a -z
            // neighbour (orient 2) at idx 1 uses sprite 6.
            Sprite sprite = data.sprites[_wallOrient + 4 * idx];

            mainBuilding.sprite = sprite;
        }
    }

    public void ChangeNeighbors() {
        if (AstarPath.active == null) {
            return;
        }

        GridGraph graph = AstarPath.active.astarData.gridGraph;

        Bounds left  = transform.parent.collider.bounds;
        Bounds right = transform.parent.collider.bounds;

        left.center  += new Vector3(0, 0, -1);
        right.center += new Vector3(-1,0, 0);

        var leftWallNodes  = graph.GetNodesInArea(left);
        var rightWallNodes = graph.GetNodesInArea(right);
        
        // Only the first node in each shifted area is checked for a wall.
        bool leftWallExists  = leftWallNodes.Count  > 0 && (leftWallNodes [0].unit as CityWall);
        bool rightWallExists = rightWallNodes.Count > 0 && (rightWallNodes[0].unit as CityWall);

        // A -z neighbour adds 2 and a -x neighbour adds 1, giving orientations 0 to 3.
        this.wallOrient = (WallOrient)((leftWallExists ? 2 : 0) + (rightWallExists ? 1 : 0));
    }
}
