/*
 * Keeps a UI element positioned next to a target transform every frame. SetMode stores one of two
 * update methods in updateFunc, and LateUpdate calls it. World-space mode projects a point above
 * the target through the main camera into the GUI camera. Screen-space mode copies the target
 * position directly. Awake selects world space, so a subclass that overrides Awake must call
 * base.Awake, or LateUpdate has no delegate to call.
 */
using UnityEngine;

public class FloatingElement : MonoBehaviour {
    public delegate void EventHandler();

    protected Vector3 pos;
    protected Vector3 offset;
    protected Transform target;
    protected FloatingElementMode mode;
    /// <summary>
    /// Public so callers can read or replace it; LateUpdate invokes it without a null check.
    /// </summary>
    public EventHandler updateFunc;

    protected virtual void Awake() {
        SetMode(FloatingElementMode.WorldSpace);
    }

    public virtual void SetTarget(Transform target) {
        this.target = target;
        offset = Vector3.zero;
    }

    public virtual void SetTarget(Transform target, Vector3 offset) {
        this.target = target;
        this.offset = offset;
    }

    public void SetMode(FloatingElementMode mode) {
        this.mode = mode;
        switch (mode) {
            case FloatingElementMode.WorldSpace:
                updateFunc = WorldSpaceUpdate;
                break;
            case FloatingElementMode.ScreenSpace:
                updateFunc = ScreenSpaceUpdate;
                break;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so a target moved this frame is followed in the same
    /// frame.
    /// </summary>
    private void LateUpdate() {
        updateFunc();
    }

    protected virtual void WorldSpaceUpdate() {
        // Mathf.Lerp clamps its factor to 0..1, so scale stays between 0.5 and 1; a scaleFactor of
        // 0.5 gives 0.75. Scale is applied even when there is no target.
        transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 1, GameCamera.scaleFactor);
        if (target != null) {
            // The point sits 2 world units above the target plus offset. Viewport coordinates are
            // shared by both cameras, which lets the GUI camera map them back into its own world
            // space.
            pos = Camera.main.WorldToViewportPoint(target.position + Vector3.up * 2 + offset);
            pos = GUIManager.guiCamera.ViewportToWorldPoint(pos);
            // Zeroing z keeps the element on the GUI camera's plane whatever depth the main camera
            // reported.
            pos.z = 0;
            transform.position = pos;
        }
    }

    protected virtual void ScreenSpaceUpdate() {
        transform.localScale = Vector3.one;
        if (target != null) {
            pos = target.position + offset;
            // In screen space the target already lives in GUI coordinates, so only depth is forced
            // to -1.
            pos.z = -1;
            transform.position = pos;
        }
    }
}
