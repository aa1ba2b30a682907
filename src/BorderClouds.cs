/*
 * Removes this cloud overlay once every altar under the same parent is on and every map enemy
 * there is looted. init collects those altars and enemies, subscribes check to their tapped events
 * and runs one check at once. If everything is already clear at that point, the object is
 * destroyed immediately. Later clears fade the child sprites out first and then destroy it.
 */
using UnityEngine;
using System.Collections;

public class BorderClouds : MonoBehaviour {

	
	public GameObject top,bottom,left,right;
	public GameObject[] neg2,neg3,pos2,pos3;
	private MapEnemy[] enem;
	private Altar[] alts;
	private int ignore = -1;
	private bool initDone;
	
	public void init () {
		enem = transform.parent.GetComponentsInChildren<MapEnemy>();
		alts = transform.parent.GetComponentsInChildren<Altar>();
		foreach(Altar a in alts){
			a.tapped += check;
		}
		foreach(MapEnemy e in enem){
			e.tapped += check;
		}
		check();
		initDone = true;
	}
	
	/// <summary>
	/// Counts the altar with this ID as on for this one check, then resets ignore to -1 so later
	/// checks see the real altar states again.
	/// </summary>
	public void check(int altarID){
		ignore = altarID;
		check ();
		ignore = -1;
	}
	
	public void check(){
		foreach(Altar a in alts){
			if(a.state == AltarState.on || a.ID == ignore) continue;
			else return;
		}
		foreach(MapEnemy a in enem){
			if(a.isLooted) continue;
			else return;
		}
		if(initDone) StartCoroutine (hideClouds());
		else {
			Destroy(this.gameObject);
			Destroy(this);
		}
	}
	
	IEnumerator hideClouds(){
		var clouds = GetComponentsInChildren<SpriteRenderer>();
		// Lowers alpha by 0.05 every 0.05 s, using the first sprite's alpha for all of them, so
		// from full opacity it takes about 20 steps, roughly one second.
		while(clouds[0].color.a > 0){
			var c = clouds[0].color;
			c.a -= 0.05f;
			foreach(var cloud in clouds) cloud.color = c;
			yield return new WaitForSeconds(0.05f);
		}
		Destroy (this.gameObject);
		Destroy(this);
	}
}
