/*
 * Plays a cloud-cover transition through a single static instance. AnimClose activates the object
 * and plays the closing clouds, and AnimOpen plays the opening ones. Each schedules EndEvent,
 * which raises OnAnimEnd and deactivates the object after an opening. Both ignore calls while one
 * is playing, and both start a camera zoom coroutine.
 */
using UnityEngine;
using System.Collections;

public class CloudsTransition : MonoBehaviour {
	public static CloudsTransition inst;
	public Animation animOpen, animClose;

	[HideInInspector]
	public bool isPlaying = false, isIntermStep = true;

	public delegate void AnimEndHandler();
	public static AnimEndHandler OnAnimEnd;

	void Awake(){
		if(inst)
			return;
		else{
			inst = this;
			inst.animClose.Play();
			inst.animOpen.Play();
		}
	}

	void Start(){
		gameObject.SetActive(false);
	}

	public static void AnimOpen(bool zoomInFlag = true){
		if(inst.isPlaying)
			return;
		BattlesExtension.GoToFirstFrame(inst.animClose, "2anim_cloud");
		inst.animClose.gameObject.SetActive(false);
		inst.animOpen.gameObject.SetActive(true);
		BattlesExtension.PlayForward(inst.animOpen, "1");
		
		inst.isPlaying = true;
		inst.Invoke("EndEvent", 1.2f);
		inst.isIntermStep = true;

		// Приблизить/отдалить
		inst.StartCoroutine(zoomIn(zoomInFlag, true));
	}

	/// <summary>
	/// With fromMinMax it first jumps the zoom to 18 or 1 and waits 0.6 seconds before setting the
	/// target of 0.5 or 9. Otherwise it waits one frame.
	/// </summary>
	public static IEnumerator zoomIn(bool zoomInFlag = false, bool fromMinMax = false){
		if(fromMinMax){
			if(zoomInFlag){
				GameCamera.SetZoom(18);
			}else{
				GameCamera.SetZoom(1);
			}
			yield return new WaitForSeconds(0.6f);
		}else{
			yield return 0;
		}
		
		if(zoomInFlag){
			GameCamera.zoom = 0.5f;
		}else{
			GameCamera.zoom = 9;
		}
	}

	public static void AnimClose(bool zoomInFlag = false){
		if(inst.isPlaying)
			return;
		BattlesExtension.GoToFirstFrame(inst.animOpen, "1");
		inst.animOpen.gameObject.SetActive(false);
		inst.gameObject.SetActive(true);
		inst.animClose.gameObject.SetActive(true);
		BattlesExtension.PlayForward(inst.animClose, "2anim_cloud");
		
		inst.isPlaying = true;
		inst.Invoke("EndEvent", 2);
		inst.isIntermStep = false;

		//Приблизить/отдалить
		inst.StartCoroutine(zoomIn(zoomInFlag, false));
	}

	/// <summary>
	/// Invoke calls this by name, so a rename breaks both scheduled calls.
	/// </summary>
	public void EndEvent(){
		if(OnAnimEnd != null) OnAnimEnd();
		isPlaying = false;
		if(isIntermStep)
			inst.gameObject.SetActive(false);
	}
}
