/*
 * Animates values and highlights and links scene units to stored data. The tweener classes run a
 * per-frame coroutine that moves a float toward a target and hand each new value to a callback.
 * Unit and its subclasses keep a definition, looked up by a serialized id, and a profile object.
 * The level setter copies a visual prefab when the level changes. ExploreBuilding applies a
 * navigation area over its bounds shortly after it wakes. HighlightArea reads the first A* grid
 * graph, marks unwalkable nodes that border walkable ones, covers them with greedily grown square
 * quads in one mesh, and fades that mesh in and out through its tint alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for tweens that advance one step per frame in a coroutine. Subclasses supply TweenForward
/// and TweenReverse, which return true once the target is reached, and ApplyValue, which publishes
/// the current value.
/// </summary>
public abstract class Tweener : UnityEngine.MonoBehaviour
{
    public delegate void EventDelegate(bool direction);

    /// <summary>
    /// Invoked with the current direction when a run reaches its target. Stop and OnDisable end a
    /// run without invoking it.
    /// </summary>
    public Tweener.EventDelegate onFinished;
    
    /// <summary>
    /// True whenever no tween coroutine is running. The Play methods start a coroutine only while
    /// it is true. So calling PlayReverse during a forward run only swaps tweenFunc, and the loop
    /// already running heads to the new target.
    /// </summary>
    public bool done { get; protected set; }
    /// <summary>
    /// True means toward the end value, false toward the start value.
    /// </summary>
    public bool direction { get; protected set; }
    
    /// <summary>
    /// Step function the running coroutine calls each frame. The Play methods replace it, even
    /// during a run.
    /// </summary>
    protected TweenEventHandler tweenFunc;

    public delegate bool TweenEventHandler();

    protected virtual void Awake()
    {
        this.done = true;
        this.direction = false;
    }

    /// <summary>
    /// Unity stops a component's coroutines when it is disabled, so done is reset here to let the
    /// next Play start a fresh coroutine.
    /// </summary>
    private void OnDisable()
    {
        this.done = true;
    }

    public virtual void ResetToBeginning()
    {
        this.direction = false;
        this.Stop();
    }

    public virtual void SetToFinished()
    {
        this.direction = true;
        this.Stop();
    }

    public virtual void PlayForward()
    {
        this.direction = true;

        tweenFunc = this.TweenForward;
        // Unity cannot start a coroutine on an inactive object. In that case only direction and
        // tweenFunc change, and nothing plays.
        if (this.done && this.gameObject.activeInHierarchy)
            this.StartCoroutine(this.TweenRoutine());
    }

    public virtual void PlayReverse()
    {
        this.direction = false;

        tweenFunc = this.TweenReverse;
        if (this.done && this.gameObject.activeInHierarchy)
            this.StartCoroutine(this.TweenRoutine());
    }

    /// <summary>
    /// done is cleared before the first yield, and that part runs inside StartCoroutine. A second
    /// Play in the same frame therefore sees done false and starts no duplicate. The first step
    /// runs on the next frame.
    /// </summary>
    protected virtual System.Collections.IEnumerator TweenRoutine()
    {
        this.done = false;
        yield return null;

        while (!done)
        {
            // tweenFunc is read anew every frame, so a direction change takes effect on the
            // following step.
            if (tweenFunc())
            {
                this.done = true;
                if (this.onFinished != null)
                    this.onFinished(this.direction);
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// StopAllCoroutines halts every coroutine on this component, not only the tween loop, and
    /// onFinished is not called.
    /// </summary>
    public virtual void Stop()
    {
        this.done = true;
        this.StopAllCoroutines();
    }

    protected abstract bool TweenForward();
    protected abstract bool TweenReverse();

    public abstract void ApplyValue();
}

/// <summary>
/// Moves value linearly toward to or from at speed units per second and pushes each new value
/// through onApplyValue.
/// </summary>
public class FloatLinearTweener : Tweener
{
    public float value;
    /// <summary>
    /// speed is the rate in use. The Play overrides copy forwardSpeed or reverseSpeed into it, so
    /// reversing mid-run also switches the rate.
    /// </summary>
    public float from, to, speed;
    public float forwardSpeed, reverseSpeed;

    public delegate void EventHandler(float value);

    public FloatLinearTweener.EventHandler onApplyValue;

    public override void ResetToBeginning()
    {
        base.ResetToBeginning();

        this.value = this.from;
        this.ApplyValue();
    }

    public override void SetToFinished()
    {
        base.SetToFinished();

        this.value = this.to;
        this.ApplyValue();
    }

    public override void PlayForward()
    {
        this.speed = this.forwardSpeed;
        base.PlayForward();
    }

    public override void PlayReverse()
    {
        this.speed = this.reverseSpeed;
        base.PlayReverse();
    }

    protected override bool TweenForward()
    {
        return this.Tween(this.to);
    }

    protected override bool TweenReverse()
    {
        return this.Tween(this.from);
    }

    /// <summary>
    /// Steps value toward target and clamps at the target. Example: value 0, target 1, speed 2,
    /// deltaTime 0.3 gives 0.6, then 1.2, which clamps to 1 and returns true. If value already
    /// equals target, neither branch runs and the call returns true at once.
    /// </summary>
    private bool Tween(float target)
    {
        if (this.value < target)
        {
            this.value += Time.deltaTime * this.speed;

            if (this.value > target)
                this.value = target;
        }
        else if (this.value > target)
        {
            this.value -= Time.deltaTime * this.speed;

            if (this.value < target)
                this.value = target;
        }

        this.ApplyValue();

        // The clamps above land value exactly on target, so this float equality ends the run.
        return (target == this.value);
    }

    public override void ApplyValue()
    {
        if (this.onApplyValue != null)
            this.onApplyValue(this.value);
    }
}

/// <summary>
/// A unit whose profile is matched to a stored PUniqueUnit through pID, so one scene object keeps
/// its own saved state.
/// </summary>
public class UniqueUnit : Unit
{
    /// <summary>
    /// Hidden in the Inspector but serialized. Serialize sets it once from GetInstanceID while it
    /// is still 0.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected int pID;

    /// <summary>
    /// Yields null when _pData holds a plain PUnit rather than a PUniqueUnit.
    /// </summary>
    public new PUniqueUnit pData { get { return _pData as PUniqueUnit; } }
    /// <summary>
    /// Overriding the factory makes the base saveProfile create a PUniqueUnit when no profile
    /// exists yet.
    /// </summary>
    protected override void createProfile()
    {
        _pData = new PUniqueUnit();
    }

    /// <summary>
    /// The base call creates the profile if needed and writes id and level. This adds the lookup
    /// key, the current scene name and a back-reference to this unit.
    /// </summary>
    public override void saveProfile()
    {
        base.saveProfile();
        this.pData.instanceID = pID;
        this.pData.sceneName = Application.loadedLevelName;
        this.pData.unit = this;
    }

    public override void loadProfile()
    {
        base.loadProfile();
    }

    /// <summary>
    /// After the base resolves data from sID, this searches stored profiles for one whose
    /// instanceID equals pID. A match is relinked to this unit. When the lookup yields null,
    /// saveProfile creates and fills a new profile.
    /// </summary>
    public override void Deserialize()
    {
        base.Deserialize();
        _pData = PItem.GetAll<PUniqueUnit>().Find(delegate (PUniqueUnit x) {
            return x.instanceID == pID;
        });
        if (pData != null) pData.unit = this;
        else saveProfile();
    }
    public override void Serialize()
    {
        base.Serialize();
        // pID is assigned only while it is 0, so later Serialize calls keep the first value.
        if (pID == 0)
            pID = GetInstanceID();
    }
}

/// <summary>
/// Scene object with a definition (data), resolved by sID, and a save profile (pData). idx is the
/// zero-based level and level is one-based.
/// </summary>
public class Unit : MonoBehaviour
{
    // start on 0
    [HideInInspector]
    public int idx;
    /// <summary>
    /// -1 means no definition id has been stored. Start deserializes only when it is set and data
    /// is still null.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int sID = -1;

    protected IUnitData _data;
    public PUnit _pData;

    public virtual IUnitData data { get { return _data; } set { _data = value; } }
    public virtual PUnit pData { get { return _pData; } set { _pData = value; } }

    /// <summary>
    /// One-based view of idx: idx 0 reads as level 1.
    /// </summary>
    public virtual int level
    {
        get
        {
            return idx + 1;
        }
        set
        {
            // Clamped to 1..max as spawn clamps it, since level 0 has no visual, and an unchanged
            // level returns early so the visual is not copied again.
            value = Mathf.Clamp(value, 1, data.getMaxLevel());
            // Example: max level 3, setting 5 clamps to 3. If the unit is already at 3, nothing is
            // copied or saved.
            if (value == level)
                return;

            // idx from 0 to <max
            idx = value - 1;

            // this != null uses Unity's overloaded equality, which is false for a destroyed
            // object. The visual copy and the Start re-run are skipped while the scene manager is
            // a BattleSManager.
            if (this != null && gameObject != null)
                if (Static.instance == null || !(Static.instance.sManager is BattleSManager))
                {
                    // data.visual is indexed by the zero-based idx, so it needs an entry for every
                    // level up to getMaxLevel.
                    Utils.copyObjects(this.gameObject, data.visual[idx]);
                    Start();
                }
            // Keeps the profile's level in step, so saveProfile and loadProfile agree.
            if (pData != null)
                pData.level = level;
        }
    }

    protected virtual void Awake() { }

    protected virtual void Start()
    {
        if (data == null && sID != -1)
            Deserialize();
    }

    protected virtual void createProfile() { _pData = new PUnit(); }

    /// <summary>
    /// Creates the profile on first save. id and level are written only when a definition is
    /// present.
    /// </summary>
    public virtual void saveProfile()
    {
        if (pData == null) createProfile();
        if (data != null)
        {
            // save data, if any
            pData.id = data.getID();
            pData.level = level;
        }
    }

    public virtual void loadProfile()
    {
        // Assigning through the level setter applies clamping, the visual copy and the profile
        // sync.
        if (pData != null && pData.level != level) level = pData.level;
    }

    public virtual void Deserialize()
    {
        // The as cast leaves data null when the item with id sID is not an IUnitData.
        data = Data.GetByID(sID) as IUnitData;
    }

    public virtual void Serialize()
    {
        // Stores the definition id so a later Start or Deserialize can restore data.
        if (data != null) sID = data.getID();
    }
}

public class ExploreBuilding : Unit
{
    /// <summary>
    /// Yields null when _data is not a BuildingData.
    /// </summary>
    public new BuildingData data { get { return _data as BuildingData; } }

    public virtual Bounds GetBounds()
    {
        if (data == null && _data == null) Debug.Log(this.gameObject.name);
        // A cube of side data.size standing on the transform position. Example: size 2 at y 0
        // gives center y 1 and a final size of (2.1, 2, 2.1).
        Vector3 size = new Vector3(data.size, data.size, data.size);
        Vector3 center = transform.position;
        center.y += size.y * 0.5f;

        // nerf and enharden
        size.x += 0.1f;
        size.z += 0.1f;

        return new Bounds(center, size);
    }

    protected override void Awake()
    {
        base.Awake();
        // Starts the delayed nav-area step so it runs after the waits in ApplyOnStart.
        StartCoroutine(ApplyOnStart());
    }

    protected virtual IEnumerator ApplyOnStart()
    {
        if (_data is GenDecorData)
        {
            // avoid building and then finishing nav -> building -> finishing
            yield return new WaitForSeconds(3);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
        }
        // GetBounds reads data at this point, after the delay, so data must be set by then.
        Utils.ApplyNavArea(GetBounds(), false, 0, this);
    }

    /// <summary>
    /// The ID value is cast to int for the lookup. If that item is not a UnitData, _data becomes
    /// null and Serialize leaves sID unchanged.
    /// </summary>
    public void initAs(ID newID)
    {
        _data = Data.GetByID((int)newID) as UnitData;
        Serialize();
    }
}

/// <summary>
/// Builds and shows one flat mesh over unwalkable grid nodes that lie next to walkable ones. Awake
/// also fetches a MeshCollider and assigns the mesh to it.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class HighlightArea : MonoBehaviour
{
    /// <summary>
    /// Reach, in nodes, of the search box around each node. Its side is nodeSize × (1 + radius), so
    /// radius 1 with nodeSize 1 gives a 2-unit box centered on the node.
    /// </summary>
    public int radius = 1;
    /// <summary>
    /// Width, in nodes, of the strips AddBorderPlanes lays around the grid.
    /// </summary>
    public int border = 30;

    /// <summary>
    /// Set by the most recent Awake and cleared in OnDestroy.
    /// </summary>
    public static HighlightArea instance;

    private List<Pathfinding.GraphNode> nodeList = new List<Pathfinding.GraphNode>();
    private float nodeSize;
    private float nodeHalfSize;
    private int nodesCount;
    private Mesh m_Mesh;
    private Vector3[] normals;
    private Vector4[] tangents;

    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();
    private List<int> triangles = new List<int>();
    private Pathfinding.GridGraph gridGraph;
    private Bounds bounds;
    private Vector3 radiusBoundsSize;
    private List<Pathfinding.GraphNode> nodesInArea;
    private Pathfinding.GraphNode[,] nodes;
    /// <summary>
    /// Grids sized width × depth. highlight marks the cells to cover, and done marks cells already
    /// inside an emitted square.
    /// </summary>
    private bool[,] highlight;
    private bool[,] done;
    private int planeSize;
    private MeshCollider meshCollider;
    private MeshRenderer mr;

    /// <summary>
    /// The mesh is marked dynamic because Rebuild refills it. The filter and the collider share
    /// this one mesh.
    /// </summary>
    void Awake()
    {
        instance = this;

        m_Mesh = new Mesh();
        m_Mesh.MarkDynamic();
        mr = GetComponent<MeshRenderer>();
        GetComponent<MeshFilter>().sharedMesh = m_Mesh;
        meshCollider = GetComponent<MeshCollider>();
        meshCollider.sharedMesh = m_Mesh;
    }

    public IEnumerator Start()
    {
        // gather all nodes from grid graph and pass to CreateMesh
        yield return new WaitForEndOfFrame();
        // Starts fully transparent, so the first Show fades in from 0.
        mr.material.SetColor("_TintColor", Color.clear);
        Rebuild();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Coroutines are started and stopped by name so a running fade can be cancelled before the new
    /// one starts. Show fades to an alpha weight of 0.5.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        StopCoroutine("LerpHighlightColor");
        StartCoroutine("LerpHighlightColor", 0.5f);
    }

    /// <summary>
    /// Fades to 0 and then deactivates. On an inactive object it only stops the fade.
    /// </summary>
    public void Hide()
    {
        StopCoroutine("LerpHighlightColor");
        if (gameObject.activeInHierarchy)
            StartCoroutine("LerpHighlightColor", 0);
    }

    /// <summary>
    /// Rises at 2 per second and falls at 1 per second, so 0 to 0.5 takes about 0.25 s and 0.5 to 0
    /// about 0.5 s. Clamping to the target makes the inequality end the loop.
    /// </summary>
    private IEnumerator LerpHighlightColor(float targetWeight)
    {
        float currentWeight = mr.material.GetColor("_TintColor").a;

        while (currentWeight != targetWeight)
        {
            if (targetWeight > currentWeight)
                currentWeight = Mathf.Clamp(currentWeight + Time.deltaTime * 2, 0, targetWeight);
            else
                currentWeight = Mathf.Clamp(currentWeight - Time.deltaTime, targetWeight, 1);

            // Lerp from clear to white scales all four channels, so weight 0.5 gives (0.5, 0.5,
            // 0.5, 0.5).
            mr.material.SetColor("_TintColor", Color.Lerp(Color.clear, Color.white, currentWeight));

            yield return null;
        }
        if (targetWeight == 0)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the buffers and reads the first graph as a grid graph. GetNodes feeds
    /// OnNodesReceived, which starts CreateMesh once every node has arrived.
    /// </summary>
    public void Rebuild()
    {
        vertices.Clear();
        uvs.Clear();
        triangles.Clear();
        nodeList.Clear();

        gridGraph = AstarPath.active.graphs[0] as Pathfinding.GridGraph;
        nodesCount = gridGraph.nodes != null ? gridGraph.nodes.Length : 0;
        nodeSize = gridGraph.nodeSize;
        nodeHalfSize = nodeSize * 0.5f;
        radiusBoundsSize = new Vector3(nodeSize, nodeSize, nodeSize) * (1 + radius);

        gridGraph.GetNodes(OnNodesReceived);
    }

    public void Refresh()
    {
    }

    private void BuildNormals()
    {
        normals = new Vector3[vertices.Count];

        for (var i = 0; i < normals.Length; i++)
        {
            normals[i] = Vector3.up;
        }
    }

    private void BuildTangents()
    {
        tangents = new Vector4[vertices.Count];

        for (var i = 0; i < normals.Length; i++)
        {
        }
    }

    /// <summary>
    /// Collects nodes until their count equals the total read in Rebuild, then builds the mesh. It
    /// returns true for every node.
    /// </summary>
    private bool OnNodesReceived(Pathfinding.GraphNode node)
    {
        nodeList.Add(node);

        if (nodeList.Count == nodesCount)
            StartCoroutine(CreateMesh());
        return true;
    }

    private IEnumerator CreateMesh()
    {
        nodes = new Pathfinding.GraphNode[gridGraph.width, gridGraph.depth];
        highlight = new bool[gridGraph.width, gridGraph.depth];
        done = new bool[gridGraph.width, gridGraph.depth];

        // check nodes for what should be highlighted and what not
        for (int j = 0; j < gridGraph.depth; j++)
            for (int i = 0; i < gridGraph.width; i++)
            {
                highlight[i, j] = false;
                done[i, j] = false;
                // nodeList is read in rows of width, so nodes must arrive row by row along x.
                nodes[i, j] = nodeList[i + j * gridGraph.width];
                bounds = new Bounds((Vector3)nodes[i, j].position, radiusBoundsSize);
                nodesInArea = gridGraph.GetNodesInArea(bounds);

                // Only unwalkable nodes qualify. The box also holds the node itself, so a walkable
                // neighbour within reach is what sets the flag.
                if (!nodes[i, j].Walkable)
                    for (int k = 0; k < nodesInArea.Count; k++)
                        if (nodesInArea[k].Walkable)
                            highlight[i, j] = true;
            }
        // Yields spread the scan, the merge and the upload over separate frames.
        yield return null;

        // count consecutive highlighted nodes
        for (int j = 0; j < gridGraph.depth; j++)
            for (int i = 0; i < gridGraph.width; i++)
            {
                // Scanning row by row from the origin, each uncovered highlighted cell starts the
                // largest square that fits there. The done check keeps squares from overlapping.
                if (highlight[i, j] && !done[i, j])
                    BuildMaxPlane(i, j);
            }
        yield return null;

        m_Mesh.vertices = vertices.ToArray();
        m_Mesh.uv = uvs.ToArray();
        m_Mesh.SetTriangles(triangles.ToArray(), 0);
        m_Mesh.Optimize();
        m_Mesh.RecalculateBounds();
        // The collider is cleared and reassigned so it picks up the new geometry.
        meshCollider.sharedMesh = null;
        meshCollider.sharedMesh = m_Mesh;
        // The mesh stays hidden until Show activates it.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Grows a square from (x, y) one ring at a time. Each ring adds the next column, planeSize + 1
    /// tall, and the next row, planeSize wide. Example: a free 3×3 block grows 1→2→3 and then stops
    /// at the grid edge or at a failing cell.
    /// </summary>
    private void BuildMaxPlane(int x, int y)
    {
        bool addingOn = true;
        planeSize = 1;

        // try to extend plane while going only ondiagonal
        while (x + planeSize - 1 < highlight.GetLength(0) - 1 && y + planeSize - 1 < highlight.GetLength(1) - 1)
        {
            // The new column takes the corner cell too, so the row below need not.
            for (int j = y; j <= y + planeSize; j++)
            {
                if (!highlight[x + planeSize, j] || done[x + planeSize, j])
                {
                    addingOn = false;
                    break;
                }
            }
            if (!addingOn)
            {
                break;
            }

            for (int i = x; i < x + planeSize; i++)
            {
                if (!highlight[i, y + planeSize] || done[i, y + planeSize])
                {
                    addingOn = false;
                    break;
                }
            }
            if (!addingOn)
                break;

            planeSize++;
        }
        MarkCompletion(x, y, planeSize);

        if (planeSize == 1)
            AddPlane((Vector3)nodes[x, y].position);
        else
            AddPlane((Vector3)nodes[x, y].position, planeSize);
    }

    /// <summary>
    /// Marks the size × size square whose lower corner is (x, y) as covered.
    /// </summary>
    private void MarkCompletion(int x, int y, int size)
    {
        for (int j = y; j < y + size; j++)
            for (int i = x; i < x + size; i++)
            {
                done[i, j] = true;
            }
    }

    /// <summary>
    /// Adds four strips around a grid whose first node is centred at nodePosition. Strip 1 spans
    /// (2·border + width) × (border − 1) nodes, and its UVs use the same counts, so the texture
    /// repeats once per node.
    /// </summary>
    private void AddBorderPlanes(Vector3 nodePosition)
    {
        int vertsCount;

        //1 - left
        vertsCount = vertices.Count;

        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z + nodeHalfSize - border * nodeSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z + nodeHalfSize - border * nodeSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z - nodeHalfSize));

        float uvs_width = border * 2 + gridGraph.width;
        float uvs_height = border - 1;

        uvs.Add(new Vector2(0, 0));
        uvs.Add(new Vector2(uvs_width, 0));
        uvs.Add(new Vector2(0, uvs_height));
        uvs.Add(new Vector2(uvs_width, uvs_height));

        // Indices 0, 2, 1 and 2, 3, 1 wind clockwise seen from above, Unity's front face, so every
        // quad faces up.
        triangles.Add(vertsCount);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 1);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 3);
        triangles.Add(vertsCount + 1);

        //2 - right

        vertsCount = vertices.Count;
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z + nodeHalfSize + (border + gridGraph.depth) * nodeSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z + nodeHalfSize + (border + gridGraph.depth) * nodeSize));

        uvs_width = border * 2 + gridGraph.width;
        uvs_height = border - 1;

        uvs.Add(new Vector2(0, 0));
        uvs.Add(new Vector2(uvs_width, 0));
        uvs.Add(new Vector2(0, uvs_height));
        uvs.Add(new Vector2(uvs_width, uvs_height));

        triangles.Add(vertsCount);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 1);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 3);
        triangles.Add(vertsCount + 1);

        //3 - back

        vertsCount = vertices.Count;
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));

        uvs_width = border - 1;
        uvs_height = gridGraph.depth;

        uvs.Add(new Vector2(0, 0));
        uvs.Add(new Vector2(uvs_width, 0));
        uvs.Add(new Vector2(0, uvs_height));
        uvs.Add(new Vector2(uvs_width, uvs_height));

        triangles.Add(vertsCount);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 1);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 3);
        triangles.Add(vertsCount + 1);

        //4 - front

        vertsCount = vertices.Count;
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width) * nodeSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (border + gridGraph.width) * nodeSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width) * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (border + gridGraph.width) * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));

        uvs_width = border - 1;
        uvs_height = gridGraph.depth;

        uvs.Add(new Vector2(0, 0));
        uvs.Add(new Vector2(uvs_width, 0));
        uvs.Add(new Vector2(0, uvs_height));
        uvs.Add(new Vector2(uvs_width, uvs_height));

        triangles.Add(vertsCount);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 1);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 3);
        triangles.Add(vertsCount + 1);
    }

    /// <summary>
    /// size is the extent beyond the first node. Example: planeSize 3 with nodeSize 1 spans from x
    /// − 0.5 to x + 2.5, three units, and UVs of 3 tile the texture once per node. All vertices sit
    /// at y 0 whatever the node height.
    /// </summary>
    private void AddPlane(Vector3 nodePosition, int planeSize)
    {
        int vertsCount = vertices.Count;

        float size = nodeSize * (planeSize - 1);
        int tiles = 1 * (planeSize);

        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x + nodeHalfSize + size, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z + nodeHalfSize + size));
        vertices.Add(new Vector3(nodePosition.x + nodeHalfSize + size, 0, nodePosition.z + nodeHalfSize + size));

        uvs.Add(new Vector2(0, 0));
        uvs.Add(new Vector2(tiles, 0));
        uvs.Add(new Vector2(0, tiles));
        uvs.Add(new Vector2(tiles, tiles));

        triangles.Add(vertsCount);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 1);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 3);
        triangles.Add(vertsCount + 1);
    }

    /// <summary>
    /// One node-sized quad with a single texture tile.
    /// </summary>
    private void AddPlane(Vector3 nodePosition)
    {
        int vertsCount = vertices.Count;

        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x + nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z + nodeHalfSize));
        vertices.Add(new Vector3(nodePosition.x + nodeHalfSize, 0, nodePosition.z + nodeHalfSize));

        uvs.Add(new Vector2(0, 0));
        uvs.Add(new Vector2(1, 0));
        uvs.Add(new Vector2(0, 1));
        uvs.Add(new Vector2(1, 1));

        triangles.Add(vertsCount);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 1);
        triangles.Add(vertsCount + 2);
        triangles.Add(vertsCount + 3);
        triangles.Add(vertsCount + 1);
    }

    void Update()
    {
        // Pressing B rebuilds the mesh from the current graph. Update runs only while the object
        // is active.
        if (Input.GetKeyDown(KeyCode.B))
        {
            Rebuild();
        }
    }
}
