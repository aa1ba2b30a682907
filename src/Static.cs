/*
 * Persistent singleton that boots the game and carries shared references across scene loads. Awake
 * keeps only the first instance, loads game data and the default profile, and spawns the GUI and
 * pool prefabs under itself. LoadScene stores the scene parameters, saves, and plays the closing
 * cloud transition. When that animation ends the next scene loads, and OnLevelWasLoaded hands the
 * parameters to the scene manager, reopens the clouds and picks the music. InitNav sizes the
 * pathfinding grid from the scene's colliders and scans it.
 */
using UnityEngine;
using System;
using System.Linq;
using Pathfinding;

public class Static : MonoBehaviour 
{
	static public Static instance;

	public GameCamera		MainCamera = null;
	public Player			Player = null;
	public GlobalMapManager	story = null;
	public Serializer		serializer;
	
	public AstarPath		Pathfinding = null;
	public UnitManager		uManager = null;
	public SceneManager		sManager = null;
	public SceneScenario	sScenario = null;
		
	public SceneParam		onLoadParam = null;
	
	public	string			enemy = "Phil";
	
	[SerializeField]
	private GameObject		guiPrefab = null;
	[SerializeField]
	private GameObject		poolsPrefab = null;
	private GameObject		guiInstance = null;
	private GameObject		poolsInstance = null;

	public static Bounds	sceneBounds;
	
	void Awake()
	{
		// A second copy, such as one arriving with a reloaded scene, destroys itself at once so
		// only the first instance and its children persist.
		if(instance != null)
		{
			DestroyImmediate(this.gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this);

		Application.targetFrameRate = 60;

		LayersManager.Init();

		InitGameDB();
		InitPlayerDB();

		// Reads the Pathfinding reference set in the inspector, so it must be assigned before
		// Awake runs.
		Pathfinding.enabled = true;
		
		SpawnGUI();
		SpawnPool();
	}
	
	private void InitGameDB()
	{
		DataLoader.LoadGameData();
	}
	
	private void InitPlayerDB()
	{
		DataLoader.LoadProfile(Player.defaultProfile);
	}	

	void Start()
	{
		// Runs the same setup for the first scene, since Unity does not send OnLevelWasLoaded when
		// the first scene loads.
		OnLevelWasLoaded();
	}	

	/// <summary>
	/// A phone may end a paused game, so the profile is saved when the game is paused and when it
	/// quits.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if(paused)
			DataLoader.SaveProfile();
	}

	void OnApplicationQuit()
	{
		DataLoader.SaveProfile();
	}
	
	void SpawnGUI()
	{
		// Returns early when no prefab is set or an instance already exists, so a repeated call
		// creates no duplicate.
		if(guiPrefab == null || guiInstance)
			return;
		guiInstance = Instantiate(guiPrefab, new Vector3(0f, 100f, 0f), Quaternion.identity) as GameObject;
		guiInstance.transform.parent = this.transform;
		guiInstance.name = "GUI";
	}

	void SpawnPool()
	{
		if(poolsPrefab == null || poolsInstance)
			return;
		poolsInstance = Instantiate(poolsPrefab) as GameObject;
		poolsInstance.transform.parent = this.transform;
		poolsInstance.name = "Pools";
	}
	
	public void LoadScene(SceneParam param)
    {
		onLoadParam = param;
		// The town's menu, and the map in it, close as the scene is left.
		GUIManager.instance.HideCityMenu();
		// Subscribes before starting the animation so the end event is not missed; AfterCloseAnim
		// unsubscribes itself so it runs once per load.
		CloudsTransition.OnAnimEnd += AfterCloseAnim;
		CloudsTransition.AnimClose(param.firstTransitionZoomIn);
		
		DataLoader.SaveProfile();
    }
	
	private void AfterCloseAnim()
	{
		CloudsTransition.OnAnimEnd -= AfterCloseAnim;
		
		// An empty scene name means returning to the last explore scene, which OnLevelWasLoaded
		// recorded.
		if(String.IsNullOrEmpty(onLoadParam.sceneName))
		{
			Application.LoadLevel(Player.lastExploreScene);
		}
		else
		{
        	Application.LoadLevel(onLoadParam.sceneName);
		}

	}
	
	#region LOAD & SAVE
	
	private void OnLevelWasLoaded()
	{
		MainCamera.Focus(Vector3.zero);
		
		if(Application.loadedLevelName.Contains("Explore"))
			Player.lastExploreScene = Application.loadedLevelName;
		
		// Without a scene manager or stored parameters, nothing is applied, and the clouds and
		// music are left as they are.
		if(sManager != null && onLoadParam != null)
		{
			sManager.SetParam(onLoadParam);

			CloudsTransition.AnimOpen( onLoadParam.secondTransitionZoomIn );

			SoundManager.CheckMusic(sManager is BattleSManager);
		}
	}
	
	#endregion	
	

	#region NAV
	public void InitNav(int width = -1, int depth = -1)
	{
		GridGraph gridGraph = Pathfinding.astarData.graphs[0] as GridGraph;

		// A default Bounds sits at the origin with zero size, so Encapsulate always keeps the
		// origin inside the result.
		sceneBounds = new Bounds();

		Collider[] colls = FindObjectsOfType(typeof(Collider)) as Collider[];
		foreach(Collider coll in colls)
		{
			if(LayersManager.IsInLayerMask(coll.gameObject, gridGraph.collision.heightMask))
				sceneBounds.Encapsulate(coll.bounds);
		}

		// With both sizes given, the grid centres on the origin and the bounds take that size;
		// otherwise the grid follows the collider bounds.
		if (depth >= 0 && width >= 0)
		{
			sceneBounds.extents = new Vector3(width * 0.5f, 1f, depth * 0.5f);
			gridGraph.center = Vector3.zero;
		}
		else
        {
		    gridGraph.center = sceneBounds.center;
        }

		if (width >= 0)
			gridGraph.Width = width;
		else
			gridGraph.Width = (int)(sceneBounds.size.x / gridGraph.nodeSize) + 32;

		if (depth >= 0)
			gridGraph.Depth = depth;
		else
			gridGraph.Depth = (int)(sceneBounds.size.z / gridGraph.nodeSize) + 32;
		
		// Camera limits use a quarter of the node counts along each axis, centred on the scene
		// bounds.
		GameCamera.RefreshCameraConstraints(sceneBounds.center, gridGraph.Width * 0.25f, gridGraph.Depth * 0.25f);

		gridGraph.UpdateSizeFromWidthDepth();
		Pathfinding.Scan();
		Pathfinding.FlushGraphUpdates();
	}
	#endregion
	
	public static string GetUniqueID()
	{
		// Reads Android's ANDROID_ID through the Java bridge, so this only works in an Android
		// player.
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    	AndroidJavaObject currentActivity     = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
    	AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
    	AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
    	return secure.CallStatic<string>("getString", contentResolver, "android_id");
	}
}
