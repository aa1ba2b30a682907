/*
 * Enemy marker on the world map that starts a battle when tapped. OnTap records its ID as the
 * player's last battle and flags the battle as final when it is the explore map's main objective.
 * It then centers the camera above the marker and calls the openBattle delegate with scene
 * parameters, or with null when no level name is set. doOpen swaps its active look for the
 * defeated one.
 */
using UnityEngine;

public class MapEnemy : Loot
{
	#region s/c/u/override
	protected override void OnTap(Vector3 point)
	{
		// remember which battle was started
        Static.instance.Player.lastBattleID = this.ID;

        // check if main objective
        if (Static.instance.sManager as ExploreSManager != null)
        {
            ExploreSManager eManager = Static.instance.sManager as ExploreSManager;
            BattleSManager.finalBattle = eManager.map.mainObjective != null && eManager.map.mainObjective == this;
        } else {
            // Outside an explore scene, finalBattle is reset to false so an earlier value does not
            // carry over.
            BattleSManager.finalBattle = false;
        }

		GameCamera.instance.Show(transform.position + new Vector3(0, 2, 0));
		
        if(!string.IsNullOrEmpty(levelName)) {

            SceneParam p                    = new SceneParam();
            p.sceneName                     = levelName;
			p.firstTransitionZoomIn			= true;
			p.secondTransitionZoomIn		= true;
			
			openBattle(p);
		}
		else{
			openBattle(null);
		}
	}
	public override void doOpen()
	{
		base.doOpen();
		activeState.SetActive(false);
		defeatedState.SetActive(true);
	}
	#endregion
	#region fields
	public OpenBattle openBattle;
	public int ID = -1;
	public string 			levelName;
	public GameObject 		activeState;
	public GameObject 		defeatedState;
	public delegate void OpenBattle(SceneParam paramseters);
	#endregion
}
