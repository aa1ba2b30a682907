/*
 * Earthquake spell that, on Start, shakes the camera and damages every building of the target team
 * within range, then destroys itself after 2.5 seconds.
 */
using UnityEngine;

public class Quake : MagicBullet {
	protected override void Start() {
		base.Start();
        Bang();
		
		Destroy(gameObject, 2.5f);
	}

    protected override void Bang() {
		base.Bang();
		GameCamera.SetCameraShake(30, true, 1f);
		
		BattleUManager bUManager = Static.instance.uManager as BattleUManager;
		if (bUManager == null) {
			return;
		}
		
		System.Collections.Generic.List<DamageDealer> tList = bUManager.getUnitsByTeam(targetTeam);
		foreach (DamageDealer dDealer in tList) {
			if (Vector3.Distance(dDealer.transform.position,transform.position) <= range) {
				if (dDealer.data as BuildingData) {
					dDealer.TakeDamage(value);
				}
			}
		}
    }
}
