/*
 * Shows a localised warning label bound to a building, fading in on Set. Deactivate runs a
 * coroutine that fades the label out and then asks FloatingGUI to pool it. A flag keeps a second
 * fade-out from starting while one is running. OnDisable resets the flag and the tween, so a
 * reused instance starts from the beginning.
 */
using UnityEngine;
using System.Collections;

public class FloatingWarning : FloatingElement {
    private TweenAlpha alphaTweener;

    [SerializeField]
    private UILabel label;

    [HideInInspector]
    public MonoBehaviour bindedObject;

    /// <summary>
    /// True while no fade-out is running; it is cleared at the start of the coroutine.
    /// </summary>
    private bool deactivateRoutineDone = true;

    protected override void Awake() {
        base.Awake();
        alphaTweener = GetComponent<TweenAlpha>();
    }

    public void Set(string key, MonoBehaviour mb) {
        label.localize.key = key;
        label.Localize();
        bindedObject = mb;
        alphaTweener.PlayForward();
    }

    public void Deactivate() {
        if (deactivateRoutineDone)
            StartCoroutine(DeactivateRoutine());
    }

    private void OnLocalize() {
        label.Localize();
    }

    private void OnDisable() {
        deactivateRoutineDone = true;
        alphaTweener.PlayForward();
        alphaTweener.ResetToBeginning();
    }

    private IEnumerator DeactivateRoutine() {
        deactivateRoutineDone = false;
        alphaTweener.PlayReverse();
        // Polls once per frame until alpha reaches 0; only then is the warning unbound and
        // deactivated.
        while (alphaTweener.value > 0)
            yield return null;
        deactivateRoutineDone = true;
        FloatingGUI.instance.PoolWarning(this, bindedObject);
    }
}
