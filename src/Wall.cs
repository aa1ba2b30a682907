using System.Collections;
using UnityEngine;
using Pathfinding;

/// <summary>
/// класс юнита(здания) Wall, наследует BattleBuilding
/// </summary>
public class Wall : BattleBuilding
{
    int _wallOrient;
    /// <summary>
    /// доступ к нужному набору параметров в _data как к WallData
    /// </summary>
    public WallData data 
    {
        get {return _data as WallData;}
    }

    /// <summary>
    /// тип стены - соседняя ли она с другими стенами
    /// </summary>
    public WallOrient wallOrient {
        get {
            return (WallOrient)_wallOrient;
        }
        set {
            _wallOrient = (int)value;
            // Values out of the level's group fall back to 0, the group's first sprite.
            if ((_wallOrient < 0) || (_wallOrient + 4 * idx >= data.sprites.Count))
                _wallOrient = 0;
            var sr = transform.GetChild(0).GetComponent<SpriteRenderer>();
            // Sprites come in groups of four per level idx; the neighbour bits select within the
            // group.
            sr.sprite = data.sprites[_wallOrient + 4 * idx];
        }
    }

    /// <summary>
    /// метод, изменяющий top, bot, left и right для класса WallData, чтобы установить стену в "угол", "т"-образую, "четверную" и тд
    /// </summary>
    public void ChangeNeighbors(bool inc = true)
    {

        if (AstarPath.active == null) {
            return;
        }
        
        GridGraph graph = AstarPath.active.astarData.gridGraph;
        // The last node of the wall's area is used as its reference cell.
        var nodes = graph.GetNodesInArea(GetBounds());
     
        if(nodes == null || nodes.Count == 0) return;
        var node = nodes[nodes.Count-1];
        node.GetConnections( otherNode =>  {
            Wall otherWall = otherNode.unit as Wall;
            // A neighbour above in z gains bit 2 and one in +x gains bit 1, or loses them when
            // this wall dies; only neighbours on those two sides are updated.
            if(otherWall && otherWall != this)
            if (otherNode.position.z > node.position.z)
                otherWall.wallOrient += inc ? 2 : -2;
            else if (otherNode.position.x > node.position.x)
                otherWall.wallOrient += inc ? 1 : -1; 
            
        });

        // Nodes come from the pathfinding list pool and must be returned.
        Pathfinding.Util.ListPool<Pathfinding.GraphNode>.Release(nodes);
    }

    protected override IEnumerator ApplyOnStart()
    {
        yield return new WaitForEndOfFrame();
        // Walls are costed by remaining health times ratio, so weaker walls become cheaper to path
        // through.
        Utils.ApplyNavArea(GetBounds(), true, data.ratio * HP, this);
        StartCoroutine (OnFirstFrame ());
    }

    protected virtual IEnumerator OnFirstFrame()
    {
        yield return new WaitForEndOfFrame();
        // Waits another frame so neighbouring walls have registered on the graph before joining.
        ChangeNeighbors ();
    }

    //при получении урона
    public override void TakeDamage(int damageTaken)
    {
        //вызываем метод базового класса
        base.TakeDamage(damageTaken);
        if (!dead) {
            // Re-applies the cost after damage so paths reflect the lower health.
            Utils.ApplyNavArea(GetBounds(), true, data.ratio * HP, this);
        }    
    }
    /// <summary>
    /// метод вызывается при смерти юнита
    /// </summary>
    public override void OnDeath()
    {
        base.OnDeath();
        ChangeNeighbors(false);
    }
}
