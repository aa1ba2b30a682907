/*
 * Shows a fading progress bar with a time label for a building. SetBuilding stores one function
 * for elapsed progress and one for total duration, reads the duration once, and fades in. Update
 * and localisation changes call Refresh, which stops doing anything once Hide clears the progress
 * function. Hide also plays the alpha tween backwards. TweenerCallback reports the building
 * through onDeactivate when alpha is at or below 0.1, which lets FloatingGUI pool the bar.
 */
using UnityEngine;

[RequireComponent(typeof(TweenAlpha))]
[RequireComponent(typeof(UISlider))]
public class FloatingProgress : FloatingElement {
    public delegate void EventHandler(MonoBehaviour monoBehaviour);
    public delegate float ProgressEventHandler(PBuilding b);

    [SerializeField]
    private UILabel label;
    [SerializeField]
    private UI2DSprite icon;

    private UISlider slider;
    private CityBuilding building;
    private TweenAlpha alphaTweener;
    /// <summary>
    /// Read only in SetBuilding, so a later change in duration is seen only after SetBuilding runs
    /// again.
    /// </summary>
    private float finishTime;

    public EventHandler onDeactivate;
    private ProgressEventHandler getProgressFunc;
    private ProgressEventHandler getFinishFunc;

    [SerializeField]
    private Color[] colors;

    protected override void Awake() {
        base.Awake();
        slider = GetComponent<UISlider>();
        alphaTweener = GetComponent<TweenAlpha>();
    }

    public void SetBuilding(CityBuilding building, ProgressEventHandler getProgressFunc, ProgressEventHandler getFinishFunc) {
        if (building == null) {
            Hide();
            return;
        }
        this.building = building;
        this.getProgressFunc = getProgressFunc;
        this.getFinishFunc = getFinishFunc;
        // The icon stays hidden until Set supplies one.
        NGUITools.SetActive(icon.gameObject, false);
        finishTime = this.getFinishFunc(building.pData);
        alphaTweener.PlayForward();
    }

    public void Set(Sprite icon, int colorIndex = 0) {
        slider.foregroundWidget.color = colors[colorIndex];
        this.icon.sprite2D = icon;
        // Height keeps the sprite's aspect: with width 40 and extents 1 by 0.5, the height becomes
        // 20.
        this.icon.height = (int)(this.icon.width * (icon.bounds.extents.y / icon.bounds.extents.x));
        NGUITools.SetActive(this.icon.gameObject, true);
    }

    private void OnLocalize() {
        Refresh();
    }

    public void Hide() {
        getProgressFunc = null;
        alphaTweener.PlayReverse();
    }

    public void Refresh() {
        if (getProgressFunc == null || building == null || building.pData == null)
            return;
        float progress = getProgressFunc(building.pData);
        // The lower value of 0.01 keeps a sliver of the bar visible at the start, also where a zero
        // finish time would give 0 over 0; past the start a zero finish time gives a full bar.
        slider.value = progress > 0 ? Mathf.Clamp(progress / finishTime, 0.01f, 1) : 0.01f;
        // The label gets the raw progress and duration, not the clamped slider value.
        label.text = GUIManager.BuildTimeLeftLabel(progress, finishTime);
    }

    private void Update() {
        Refresh();
    }

    public void TweenerCallback() {
        if (alphaTweener.value <= 0.1 && onDeactivate != null)
            onDeactivate(building);
    }
}
