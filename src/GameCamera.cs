/*
 * Drives an orthographic camera from touch, mouse and scripted moves. Update turns pinch and
 * scroll-wheel input into a 0–1 zoom value and eases orthographicSize toward it, while LateUpdate
 * eases the camera back inside a box set by RefreshCameraConstraints. Control runs as coroutines:
 * ScrollControlRoutine waits for a press, then either drags the object that onTryObjectDrag
 * returns or pans the view, and a press that barely moves becomes a Click raycast. Setting target
 * or calling Show stops all coroutines, runs a follow or approach move, and returns to
 * ScrollControlRoutine. Shake coroutines share a static shakeOffset that is added to and removed
 * from the position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameCamera : MonoBehaviour {

	public delegate void EventHandler();
	public delegate Transform TransformEventHandler(out Vector3 dragPoint);
	public delegate bool BoolEventHandler();

	/// <summary>
	/// Zoom 0 maps to orthographic size 3 and zoom 1 to size 9, so the default zoom of 0.5 gives
	/// size 6.
	/// </summary>
	public const float minSize = 3f;
	public const float maxSize = 9f;
	/// <summary>
	/// World units per cell when snapping dragged objects; positions are rounded to whole multiples
	/// of it.
	/// </summary>
	private const float gridSize = 1f;
	// Objects are set this-many steps further back in the depth
	// sorting order relative to the unit they're standing on.
	private const int dragOrderOffset = 500;
	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy; SetZoom, SetCameraShake and ScreenContainsPoint
	/// dereference it, so they need a live camera.
	/// </summary>
	public static GameCamera instance;

	[SerializeField]
	private int cameraSpeed = 5;
	[SerializeField]
	private Transform movingBG;

	/// <summary>
	/// onClick runs only when a click hits no clickable collider and preClick is unset; preClick
	/// replaces the whole raycast step.
	/// </summary>
	public EventHandler onClick;
	public EventHandler onDragEnd;
	public EventHandler preClick;
	public EventHandler onCameraReach;
	/// <summary>
	/// onDragCellProgress runs after each cell change and its result picks goodColor or badColor;
	/// onDragPixelProgress, when set, replaces grid snapping entirely.
	/// </summary>
	public BoolEventHandler onDragCellProgress;
	public BoolEventHandler onDragPixelProgress;
	/// <summary>
	/// Returning a non-null transform starts an object drag; dragPoint must be the grabbed world
	/// point, since the object keeps its offset from it.
	/// </summary>
	public TransformEventHandler onTryObjectDrag;
	public GameObject clickableObject;

    Vector3 dragOrigin;
	Vector3 dragStartScreenPoint;
    Vector3 scrollMod;
    Vector3 cameraOffset;

	/// <summary>
	/// Set in Awake from Screen.height: a 1000-pixel-high screen gives 0.05 zoom per pixel of pinch
	/// change.
	/// </summary>
	static float zoomSpeed;
	// Default controller zoom is set here.
	static float defaultZoom = .5f;
	// Controller's current zoom can be read and written to here. It is used
	// to calculate the camera size when active.
	public static float zoom = .5f;
	/// <summary>
	/// Reads the camera held by Static.instance, not this one: size 3 gives 1, size 9 gives 0, size
	/// 6 gives 1 - 3/6 = 0.5.
	/// </summary>
	public static float scaleFactor { get { return 1 - (Static.instance.MainCamera.camera.orthographicSize - minSize) / (maxSize - minSize); } }

	private Transform _target;
	public Transform target {
		get {
			return _target;
		}
		// Any assignment, even null, stops every coroutine on this component, including drags and
		// shakes; with null, FollowRoutine falls straight through to ScrollControlRoutine.
		set {
			_target = value;
			StopAllCoroutines();
			StartCoroutine(FollowRoutine());
		}
	}
	/// <summary>
	/// Hides Component.transform with a cached reference filled in Awake.
	/// </summary>
	Transform transform;

	void Awake() {
		transform = base.transform;
		instance = this;
        camera.clearFlags = CameraClearFlags.Depth;
		// Built from the camera's yaw and pitch and used when panning to turn the vertical part of
		// a drag into x/z movement; with pitch 30° and yaw 45° the x and z terms are 0.707 / 0.577
		// ≈ 1.22.
		scrollMod = new Vector3 (Mathf.Cos (transform.localEulerAngles.y * Mathf.Deg2Rad) / Mathf.Tan (transform.localEulerAngles.x * Mathf.Deg2Rad), -1, Mathf.Cos (transform.localEulerAngles.y * Mathf.Deg2Rad) / Mathf.Tan (transform.localEulerAngles.x * Mathf.Deg2Rad));
		// Positions are kept as a ground point plus this offset, 50 units back along the view
		// direction; constraints and focusing subtract or add it.
		cameraOffset = transform.forward * - 50;
		zoomSpeed = Screen.height * 0.00005f;
		ResetZoom();
	}

	void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// Clears most callbacks; onDragEnd, onCameraReach handling aside, and clickableObject keep
	/// their values.
	/// </summary>
	void OnLevelWasLoaded() {
		StopAllCoroutines();
		ResetZoom();
		onTryObjectDrag = null;
		onDragCellProgress = null;
		onDragPixelProgress = null;
		onClick = null;
		preClick = null;
		ResetCamera();
	}

	/// <summary>
	/// Starts a new ScrollControlRoutine without stopping running coroutines, so callers stop them
	/// first or run after Show has done so.
	/// </summary>
	void ResetCamera() {
		onCameraReach = null;
		dragging = false;
		StartCoroutine(ScrollControlRoutine());
    }

	void ResetZoom() {
		zoom = defaultZoom;
		SkipZoomLerp();
	}

	void Update(){
		// Compares last frame's finger spacing pp with the current tp: spreading fingers from 200
		// to 220 pixels with zoomSpeed 0.05 adds (200 - 220) × 0.05 ≈ -1, clamped to 0.
		if (Input.touches.Length == 2 && Input.touches [0].phase == TouchPhase.Moved && Input.touches [1].phase == TouchPhase.Moved && !dragging) {
			
			Vector2 tp = Input.touches [0].position - Input.touches [1].position;
			
			Vector2 pp = Input.touches [0].position - Input.touches [0].deltaPosition - (Input.touches [1].position - Input.touches [1].deltaPosition);
			zoom = Mathf.Clamp01 (zoom + (pp.magnitude - tp.magnitude) * zoomSpeed * Mathf.Clamp01 (1f - Time.deltaTime));
			
		} else if (Input.touchCount < 2) {
			// Limit allows you to zoom out a little during pinch gestures.
			zoom = Mathf.Lerp(zoom, Mathf.Clamp(zoom, 0.2f, 0.8f), Time.deltaTime * 15);
		}
		// A forward wheel gives a positive axis value, which lowers zoom and so the size.
		if (!UICamera.hoveredObject && Input.GetAxis ("Mouse ScrollWheel") != 0) //forward
		{
			zoom = Mathf.Clamp01 (zoom - Input.GetAxis ("Mouse ScrollWheel"));
		}

		// Eases toward the target size at rate deltaTime × 4; SkipZoomLerp jumps there at once.
		camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, Mathf.Lerp(minSize, maxSize, zoom), Time.deltaTime * 4);
			
	}

	/// <summary>
	/// Runs after this frame's coroutine moves, so the constraint sees the panned or followed
	/// position.
	/// </summary>
	void LateUpdate() {
        ConstrainAdjust();
	}

	/// <summary>
	/// Half-extents around ccCenter: x stays within center ± width and z within center ± depth.
	/// </summary>
	static Vector3 ccCenter;
	static float ccWidth;
	static float ccDepth;
	public static void RefreshCameraConstraints(Vector3 center, float width, float depth) {
		ccCenter = center;
		ccWidth = width;
		ccDepth = depth;
	}

	/// <summary>
	/// Subtracts cameraOffset to get the ground point, clamps it, and eases back at deltaTime × 2
	/// instead of snapping; returns whether a correction was made. Skipped while
	/// GUIManager.inExplore holds.
	/// </summary>
	bool ConstrainAdjust() {
		if (GUIManager.inExplore)
			return false;
		Vector3 newPosition = transform.position - cameraOffset;
		newPosition.x = Mathf.Clamp(newPosition.x, ccCenter.x - ccWidth, ccCenter.x + ccWidth);
		newPosition.z = Mathf.Clamp(newPosition.z, ccCenter.z - ccDepth, ccCenter.z + ccDepth);
		if (newPosition + cameraOffset == transform.position)
			return false;
		transform.position = Vector3.Lerp(transform.position, newPosition + cameraOffset, Time.deltaTime * 2);
		return true;
	}

	/// <summary>
	/// With center x 0 and width 10, a point at x 14 becomes 10 when instant, or moves part of the
	/// way there when eased.
	/// </summary>
	bool ConstrainAdjust(ref Vector3 pointToAdjust, bool instant = false) {
		if (GUIManager.inExplore)
			return false;
		Vector3 newPoint = pointToAdjust;
		newPoint.x = Mathf.Clamp(newPoint.x, ccCenter.x - ccWidth, ccCenter.x + ccWidth);
		newPoint.z = Mathf.Clamp(newPoint.z, ccCenter.z - ccDepth, ccCenter.z + ccDepth);
		if (newPoint == pointToAdjust)
			return false;
		pointToAdjust = instant ? newPoint : Vector3.Lerp(pointToAdjust, newPoint, Time.deltaTime * 2);
		return true;
	}

	// Directly sets zoom offset value.
	public static void SetZoom(float value) {
		// Writes the size, not zoom, so Update eases the size back toward the zoom target on later
		// frames.
		instance.camera.orthographicSize = value;
	}

	/// <summary>
	/// Each frame looks for a fresh press not over UI and not GUI-locked; an object drag takes
	/// precedence over panning, and yielding the nested coroutine waits until that drag ends.
	/// </summary>
	IEnumerator ScrollControlRoutine() {
		while (true) {
			if (Input.GetMouseButtonDown(0) && !UICamera.hoveredObject && !GUIManager.guiLocked) {
				dragging = false;

				if (onTryObjectDrag != null) {
					Vector3 dragPoint;
					var draggedObject = onTryObjectDrag(out dragPoint);
					if (draggedObject) {
						yield return StartCoroutine(ObjectDragRoutine(draggedObject, dragPoint));
						continue;
					}
				}

				yield return StartCoroutine(ScrollDragRoutine());
			}
			yield return null;
		}
	}
	/// <summary>
	/// Moves the dragged object on the grid and keeps every current building's parent at its
	/// starting offset from it. During the drag their sprites sit 500 sorting steps further and are
	/// tinted; on release both are undone and onDragEnd runs.
	/// </summary>
	IEnumerator ObjectDragRoutine(Transform draggedObject, Vector3 dragPoint) {
		Vector3 dragOffset = draggedObject.position - dragPoint;
		var siblingsOffsets = new Vector3[GUIManager.instance.currentBuildings.Count];
		for (int i = 0; i < siblingsOffsets.Length; i++) {
			siblingsOffsets [i] = draggedObject.position - GUIManager.instance.currentBuildings [i].transform.parent.position;
		}
		// Starting cell: with gridSize 1, x 3.4 rounds to 3, and the object first moves when
		// pointer plus offset reaches 3.5 and rounds to 4.
		int px = Mathf.RoundToInt((dragPoint + dragOffset).x / gridSize);
		int py = Mathf.RoundToInt((dragPoint + dragOffset).z / gridSize);

		dragging = true;
		var spriteRenderers = new List<SpriteRenderer[]>();
		for(int i = 0 ; i < siblingsOffsets.Length ; i++) {
			spriteRenderers.Add(GUIManager.instance.currentBuildings[i].transform.parent.GetComponentsInChildren<SpriteRenderer>());
			ModifyOrder(spriteRenderers[i], dragOrderOffset);
			ChangeColor(spriteRenderers[i], goodColor);
		}
        while(Input.GetMouseButton(0))
        {
        	Ray ray = camera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// Frames where the ray misses the edge layer within 500 units leave everything where
			// it is.
			if (Physics.Raycast (ray, out hit, 500, (int)LayersManager.edgeMask)) {
				if (onDragPixelProgress != null) {
					onDragPixelProgress();
				} else {
					int nx = Mathf.RoundToInt((hit.point + dragOffset).x / gridSize);
					int ny = Mathf.RoundToInt((hit.point + dragOffset).z / gridSize);
					if (nx != px || ny != py) {
                        px = nx;
                        py = ny;
						// Snapping also forces y to 0.
						draggedObject.position = new Vector3(nx * gridSize, 0, ny * gridSize);
						for(int i = 0 ; i < siblingsOffsets.Length ; i++) {
							if (GUIManager.instance.currentBuildings[i].transform.parent == draggedObject)
								continue; //no hay que tocar el que debe seguir.
							// The offset was taken as dragged minus sibling, so subtracting it
							// restores the original spacing.
							GUIManager.instance.currentBuildings[i].transform.parent.position = draggedObject.position - siblingsOffsets[i];
						}
						if(onDragCellProgress != null) {
							bool allowed = onDragCellProgress();
							for(int i = 0 ; i < siblingsOffsets.Length ; i++)
								ChangeColor(spriteRenderers[i], allowed ? goodColor : badColor);
						}
					}
				}
            }
			yield return null;
        }
		// Reverses the sorting shift and sets plain white, whatever color the sprites had before
		// the drag.
		for(int i = 0 ; i < siblingsOffsets.Length ; i++) {
			ModifyOrder(spriteRenderers[i], -dragOrderOffset);
			ChangeColor(spriteRenderers[i], Color.white);
		}
		if(onDragEnd != null){
			onDragEnd();
		}
	}

	/// <summary>
	/// Additive, so a +offset call followed by a -offset call leaves the order unchanged.
	/// </summary>
	public static void ModifyOrder(SpriteRenderer[] srs, int amount) {
		foreach (SpriteRenderer sr in srs) {
			sr.sortingOrder += amount;
		}
	}

	public static void ChangeColor(SpriteRenderer[] srs, Color color) {
		foreach (SpriteRenderer sr in srs) {
			sr.color = color;
		}
	}

	public static void ModifyOrder(Transform t, int amount) {
		SpriteRenderer[] srs = t.GetComponentsInChildren<SpriteRenderer>();
		ModifyOrder(srs, amount);
	}

	public static void ChangeBuildingColor(Transform t, bool allowed) {
		SpriteRenderer[] srs = t.GetComponentsInChildren<SpriteRenderer>();
		ChangeColor(srs, allowed ? goodColor : badColor);
	}

	public static void ChangeBuildingColor(Transform t, Color color) {
		SpriteRenderer[] srs = t.GetComponentsInChildren<SpriteRenderer>();
		ChangeColor(srs, color);
	}

	/// <summary>
	/// Both tints are half transparent; badColor is a dark red.
	/// </summary>
	static readonly Color goodColor = new Color(1, 1, 1, 0.5f);
	static readonly Color badColor = new Color(0.75f, 0.15f, 0.15f, 0.5f);

    /// <summary>
    /// Panning keeps the world point first pressed under the pointer: each frame the camera moves
    /// by that point minus the pointer's current world point, plus the tilt correction and shake. A
    /// press that stays within fuseDistance and is not cancelled ends in Click; HoldRoutine runs
    /// alongside to end a still hold early.
    /// </summary>
    IEnumerator ScrollDragRoutine() {
        Vector3 dragOrigin = camera.ScreenToWorldPoint(Input.mousePosition);
		bool chargingClick = true;
		dragStartScreenPoint = Input.mousePosition;
		StartCoroutine(HoldRoutine());
        while(Input.GetMouseButton(0))
		{
			previousPosition = transform.position;
			if (chargingClick) {
				// Compared with a squared length, so 10 means about 3.2 pixels of movement.
				if ((Input.mousePosition - dragStartScreenPoint).sqrMagnitude > fuseDistance) {
					chargingClick = false;
				}
			}
			// A second finger or hovering UI ends the pan and rules out a click.
			if (Input.touchCount > 1 || UICamera.hoveredObject != null) {
				chargingClick = false;
				break;
			}
            Vector3 currentPos = camera.ScreenToWorldPoint(Input.mousePosition);
            Vector3 movePos = dragOrigin - currentPos; //position

			transform.position = transform.position + movePos + scrollMod * movePos.y + shakeOffset;
            yield return null;
			// Checked after the yield so HoldRoutine's update from that frame counts; a hold
			// ending here still has chargingClick set, so Click fires while the button is down.
			if (m_DragFailed)
				break;
		}
		if (chargingClick) {
			Click();
		}
		StartCoroutine(ScrollVelocity());
    }

	IEnumerator ScrollVelocity() {
		yield break;
	}
	private float holdInteractTime = 0.33f;
	private float fuseDistance = 10;
	bool m_DragFailed = false;
	/// <summary>
	/// Sets m_DragFailed only if the pointer stays pressed and within fuseDistance for 0.33
	/// seconds; moving away or releasing ends it quietly.
	/// </summary>
	IEnumerator HoldRoutine() {
		float dragFailTime = Time.time + holdInteractTime;
		m_DragFailed = false;
		while (Input.GetMouseButton(0) && (Input.mousePosition - dragStartScreenPoint).sqrMagnitude < fuseDistance) {
			if (Time.time >= dragFailTime) {
				m_DragFailed = true;
				yield break;
			}
			yield return null;
		}
		yield break;
	}

	// Handles click events and passes point to system.
	// Do not confuse with OnClick events.
	// This is for geometry owned by the scene.
	void Click() {
		// GUI lock blocks clicks unless a clickableObject rule is set, in which case the raycast
		// still runs.
		if (UICamera.hoveredObject || (GUIManager.guiLocked && clickableObject == null))
			return;

		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		if (preClick != null) {
			preClick();
		} else {
			RaycastHit hit;

			// See if the user clicked on a clickable surface.
			if (Physics.Raycast(ray, out hit, 500, (int)LayersManager.clickableMask)) {
				// Don't do anything if there's a rule to allow only clicks on a certain object
				bool clickValid = true;
				if(clickableObject != null) {
					clickValid = false;
					if(clickableObject == hit.collider.gameObject)
						clickValid = true;
					// Only direct children count; deeper descendants of clickableObject do not
					// make the click valid.
					foreach(Transform child in clickableObject.transform) {
						if(child.gameObject == hit.collider.gameObject)
							clickValid = true;
					}
				}
				if(clickValid)
					hit.collider.SendMessage("OnTap", hit.point, SendMessageOptions.DontRequireReceiver);
			} else	if (onClick != null)
					onClick();
						
		}
	}

	public void Focus(Transform target) {
		this.target = target;
	}

	/// <summary>
	/// Clearing target goes through the setter, which stops coroutines and, via FollowRoutine,
	/// restarts scroll control before the jump.
	/// </summary>
	public void Focus(Vector3 position) {
		target = null;
		transform.position = position + cameraOffset;
	}

	public void SkipLerp() {
		if (_target != null)
			transform.position = _target.position + cameraOffset;
	}

	public void SkipZoomLerp() {
		camera.orthographicSize = Mathf.Lerp(minSize, maxSize, zoom);
    }

	bool dragging = false;
	Vector3 previousPosition;
    /// <summary>
    /// Eases toward the target at cameraSpeed per second; it handles clicks itself, so there is no
    /// panning or object dragging while following.
    /// </summary>
    IEnumerator FollowRoutine() {
		while (_target != null)
		{
			transform.position = Vector3.Lerp (transform.position, _target.position + cameraOffset, Time.deltaTime * cameraSpeed) + shakeOffset;
			if (Input.GetMouseButtonDown (0)) {
				Click ();
			}
			yield return null;
		}
		StartCoroutine(ScrollControlRoutine());
    }

	public AnimationCurve showApproachCurve;
    bool show;
    /// <summary>
    /// Stops every coroutine, including follow, drags and shakes, before the approach.
    /// </summary>
    public void Show(Vector3 point, EventHandler onReach = null) {
		StopAllCoroutines ();
		onCameraReach = onReach;
		StartCoroutine(ShowRoutine(point));
    }

	/// <summary>
	/// Clamps the goal into the constraint box at once, then follows showApproachCurve over 0.33
	/// seconds, about 20 frames at 60 fps; Min keeps the last frame at curve time 1. It sets
	/// _target directly, so no FollowRoutine starts, and ResetCamera clears onCameraReach after it
	/// runs.
	/// </summary>
	IEnumerator ShowRoutine(Vector3 point) {
		float duration = .33f;
		float curveProgress = 0;
		Vector3 startPosition = transform.position;
		ConstrainAdjust(ref point, true);
		while (curveProgress < 1) {
			yield return null;
			curveProgress += Time.deltaTime / duration;
			transform.position = Vector3.Lerp(startPosition, point + cameraOffset, showApproachCurve.Evaluate(Mathf.Min(curveProgress, 1))) + shakeOffset;

		}
        if(onCameraReach != null)
            onCameraReach();
		_target = null;
		ResetCamera();
	}
	static float shakeEndTime;
	/// <summary>
	/// shakeEndTime is shared, so a new call also moves the end of any shake still running; with
	/// stackShake, several CameraShake loops update the offset together. Name-based starts let
	/// StopCoroutine find them.
	/// </summary>
	public static void SetCameraShake(float force, bool stackShake, float duration) {
		shakeEndTime = Time.time + duration;
		if (!stackShake)
			instance.InterruptShakeRoutines ();
		instance.StartCoroutine ("CameraShake", force);
	}
	void InterruptShakeRoutines() {
		StopCoroutine ("CameraShakeFadeAway");
		StopCoroutine ("CameraShake");
		shakeFadeDone = true;
	}
	/// <summary>
	/// Maps Perlin noise from 0–1 to ±0.05 on x and z and eases toward it at deltaTime × force; at
	/// the end a fade starts only if none is running.
	/// </summary>
	IEnumerator CameraShake(float force) {
		while (Time.time < shakeEndTime) {
			shakeOffset = Vector3.Lerp( shakeOffset, new Vector3( Mathf.PerlinNoise( 0, Time.time * force ) * 0.1f - 0.05f, 0f, Mathf.PerlinNoise( Time.time * force, Time.time * force ) * 0.1f - 0.05f), Time.deltaTime * force);
			ApplyCurrentShake ();
			yield return null;
		}
		if (shakeFadeDone)
			StartCoroutine ("CameraShakeFadeAway");
	}

	bool shakeFadeDone = true;
	static Vector3 shakeOffset = Vector3.zero;
	/// <summary>
	/// Eases the offset toward zero until its squared length falls below 0.001, then zeroes it.
	/// </summary>
	IEnumerator CameraShakeFadeAway() {
		shakeFadeDone = false;
		while(shakeOffset.sqrMagnitude > 0.001f)
		{
			shakeOffset = Vector3.Lerp( shakeOffset, Vector3.zero, Time.deltaTime );
			ApplyCurrentShake ();
			yield return null;
		}
		shakeOffset = Vector3.zero;
		shakeFadeDone = true;
	}

	Vector3 prevShake = Vector3.zero;
	/// <summary>
	/// Removes the previously applied offset before adding the current one, so shake never
	/// accumulates in the position.
	/// </summary>
	void ApplyCurrentShake() {
		if (prevShake != Vector3.zero) {
			transform.position = transform.position - prevShake;
			prevShake = Vector3.zero;
		}
		if (shakeOffset != Vector3.zero) {
			transform.position = transform.position + shakeOffset;
			prevShake = shakeOffset;
		}
	}

	/// <summary>
	/// Viewport space runs 0 to 1 on both axes, so this tests whether the point's x and y lie on
	/// screen.
	/// </summary>
	static Rect rect = new Rect (0, 0, 1, 1);
	public static bool ScreenContainsPoint(Vector3 point) {
		return rect.Contains (instance.camera.WorldToViewportPoint (point));
	}
}
