/*
 * Shows a unit's HP ratio. After each Refresh the bar stays fully visible for duration seconds,
 * then fades at fadeSpeed per second, and finally returns itself through RetriveHealthbar. Each
 * Refresh stops the running coroutines, which restarts that timer, so repeated hits keep the bar
 * on screen.
 */
using UnityEngine;
using System.Collections;

public class Healthbar : FloatingElement {
    private UISlider slider;
    private DamageDealer dd;
    private UIPanel panel;
    private float duration = 1.5f;
    private float fadeSpeed = 3;

    protected override void Awake() {
        base.Awake();
        slider = GetComponent<UISlider>();
        panel = GetComponent<UIPanel>();
    }

    public void SetDamageDealer(DamageDealer dd) {
        this.dd = dd;
    }

    public void Refresh() {
        // HP 30 of maxHP 120 gives 0.25; the lower bound of 0.01 keeps a sliver visible.
        slider.value = Mathf.Clamp((float)dd.HP / (float)dd.data.maxHP[dd.idx], 0.01f, 1);
        if (duration >= 0) {
            panel.alpha = 1;
            StopAllCoroutines();
            StartCoroutine(DurationRoutine());
        }
    }

    private IEnumerator DurationRoutine() {
        yield return new WaitForSeconds(duration);
        yield return StartCoroutine(FadeOutRoutine());
        FloatingGUI.instance.RetriveHealthbar(dd);
    }

    private IEnumerator FadeOutRoutine() {
        // At fadeSpeed 3, alpha goes from 1 to below 0.01 in about a third of a second.
        while (panel.alpha >= 0.01f) {
            panel.alpha -= Time.deltaTime * fadeSpeed;
            yield return null;
        }
    }
}
