/*
 * Base for buildings in the city view. Each instance sits in the static buildingList while it is
 * alive, maps its level onto idx and copies in the matching visual model, and saves its position
 * through the parent transform. Construction and upgrade hooks show or hide a scaffold and one
 * builder unit per size step, and call Init again to collect the sprite renderers anew. Tapping
 * selects the building and moves the camera; selection runs coroutines that pulse the first
 * sprite's colour, and deselection stops them and fades back to white.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CityBuilding : UniqueUnit {
    public delegate void EventHandler();

    /// <summary>
    /// Every building adds itself in Awake and removes itself in OnDestroy.
    /// </summary>
    public static readonly List<CityBuilding> buildingList = new List<CityBuilding>();

    [HideInInspector]
    public int index;
    [HideInInspector]
    public static bool locked = false;

    SpriteRenderer[] spriteRenderers;
    public GUIManager.DialogEventHandler tutorialProgress;

    Scaffold scaffold;

    public EventHandler onSelect;
    public EventHandler onDeselect;

    protected readonly List<Unit> builders = new List<Unit>();

    public CityBuildingData data {
        get { return _data as CityBuildingData; }
    }

    public PBuilding pData {
        get { return _pData as PBuilding; }
    }

    /// <summary>
    /// Level is idx + 1, so level 0 maps to idx -1: the first visual is copied but all sprites are
    /// hidden. Setting 5 with a max level of 3 clamps to 3 and uses visual[2]; setting the current
    /// level does nothing.
    /// </summary>
    public override int level {
        get { return idx + 1; }
        set {
            value = Mathf.Clamp(value, 0, data.getMaxLevel());

            if (value == level) return;

            // Update the visual model.
            idx = value - 1;

            GameObject visual;

            if (idx >= 0) {
                visual = data.visual[idx];
            } else {
                visual = data.visual[0];
            }

            Utils.copyObjects(gameObject, visual);

            foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>()) {
                sr.enabled = idx >= 0;
            }

            // Re-runs Start once the new model is copied in.
            Start();

            if (pData != null) {
                pData.level = level;
            }
        }
    }

    override protected void createProfile() {
        _pData = new PBuilding();
    }

    // Handle the OnTap event.
    protected virtual void ActivateBuilding() {
        GUIManager.instance.SelectBuilding(this, true);

        if (this as Mine) {
            // Centres the camera 4 zoom-scaled units below the building's centre; a Mine also
            // passes the collect callback.
            Static.instance.MainCamera.Show(centerPosition - Vector3.up * 4.0f * GameCamera.zoom, GUIManager.instance.MineCollect);
        } else {
            Static.instance.MainCamera.Show(centerPosition - Vector3.up * 4.0f * GameCamera.zoom, null);
        }
    }

    public Vector3 centerPosition {
        // Falls back to the origin when there is no collider.
        get { return collider ? collider.bounds.center : Vector3.zero; }
    }

    public Vector3 offsetToCenter {
        get { return centerPosition - transform.position; }
    }

    override protected void Awake() {
        base.Awake();
        buildingList.Add(this);
        Init();
    }
    
    protected virtual void Init() {
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
    }

    protected virtual void OnDestroy() {
        buildingList.Remove(this);
    }

    public override void saveProfile() {
        base.saveProfile();
        // The building is placed through its parent transform, so the parent's position is what
        // gets saved and restored.
        pData.pos = transform.parent.position;
    }
    
    public override void loadProfile() {
        base.loadProfile();
        transform.parent.position = pData.pos;
        OnLoaded();
    }

    void OnTap() {
        if (locked) return;

        if (tutorialProgress != null) {
            tutorialProgress.Invoke();
        }

        ActivateBuilding();
    }

    public virtual void OnConstructionStarted() {
        ShowScaffold();
        Init();
        ShowBuilders();
    }

    public virtual void OnConstructionFinished() {
        HideScaffold();
        Init();
        HideBuilders();
    }

    public virtual void OnUpgradeStarted() {
        ShowScaffold();
        Init();
        ShowBuilders();
    }
    
    public virtual void OnUpgradeFinished() {
        HideScaffold();
        HideBuilders();
        Init();
    }

    public virtual void OnUpgradeCanceled() {
        HideScaffold();
        HideBuilders();
        Init();
    }

    public virtual void OnDragFinished() { }
    public virtual void OnDragProgress(bool allow = true) { }

    protected virtual void OnLoaded() {
        // A building loaded mid-construction gets its scaffold and builders back.
        if (Production.BuildingInConstruction(pData)) {
            ShowScaffold();
            ShowBuilders();
        }

        Init();
    }

    protected void ShowScaffold() {
        PrefabData pfData = Data.GetByID((int)ID.Scaffold) as PrefabData;
        GameObject go = Instantiate(pfData.prefab) as GameObject;
        scaffold = go.GetComponent<Scaffold>();
        scaffold.size = data.data.size;
        // The scaffold draws the main sprite only for a building that has no level yet.
        scaffold.withMainSprite = (level < 1);
        scaffold.transform.position = transform.position;
        scaffold.transform.parent = transform;
        scaffold.Generate();
    }
    
    protected void HideScaffold() {
        if (!scaffold || !scaffold.gameObject) return;
        DestroyImmediate(scaffold.gameObject);
    }

    protected void ShowBuilders() {
        // One builder per unit of size, each made a child of the building's parent.
        for (int i = 0; i < data.data.size; i++) {
            Unit u = Static.instance.uManager.spawn((int)ID.PeasantBuilder, 0, false, true);

            UnitComponent uc = u.GetComponent<UnitComponent>();
            if (uc) {
                uc.ToggleRendererToDefault();
            }

            builders.Add(u);
            u.transform.parent = transform.parent;
            (u as CityMover).Build(this, true, 7.5f, 45f);
        }
    }

    protected void HideBuilders() {
        foreach (Unit u in builders) {
            Destroy(u.gameObject);
        }

        builders.Clear();
    }

    public virtual Vector3 GetRandomOutterPoint() {
        Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
        // Example: size 20 gives an offset between 1 and 1.5 on both x and z, so the point lies
        // about 1.4 to 2.1 units from the centre, in a random direction, relative to the parent.
        float offset = Random.Range(data.data.size * 0.05f, data.data.size * 0.075f);
        Vector3 inc = new Vector3(offset, 0, offset);
        inc = BattlesExtension.RotateY(inc, Random.Range(0, 360));
        return center + inc;
    }

    public virtual Vector3 GetRandomLocalPoint() {
        Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
        // Same pattern as GetRandomOutterPoint, but with a fixed offset of 1 to 1.65 per axis.
        float offset = Random.Range(1, 1.65f);
        Vector3 inc = new Vector3(offset, 0, offset);
        inc = BattlesExtension.RotateY(inc, Random.Range(0, 360));
        return center + inc;
    }

    public void Select() {
        if (!this) return;

        StartCoroutine("FlashHighlight");

        if (animation) {
            animation.Play("Selection");
        }

        // Callbacks fire once and are then cleared, so each one must be registered again for the
        // next select.
        if (onSelect != null) {
            onSelect();
            onSelect = null;
        }
    }

    public void Deselect(bool instant = false) {
        if (!this) return;

        if (instant) {
            // Instant deselect halts the selection animation and any flash at once; the other path
            // fades back over time through LerpToBlack.
            if (animation) {
                animation.Stop();
            }
            if (gameObject.activeInHierarchy) {
                StopAllCoroutines();
            }
            InstantRestoreColor();
        } else {
            StopCoroutine("FlashHighlight");
            SmoothRestoreColor();
        }

        if (onDeselect != null) {
            onDeselect();
            onDeselect = null;
        }
    }

    public void Pump() {
        if (animation) {
            animation.Blend("Selection");
        }
    }

    public void Interrupt() {
        StopAllCoroutines();
    }

    void OnDisable() {
        InstantRestoreColor();
    }

    void InstantRestoreColor() {
        // Only the first renderer is reset; the guard covers no renderers or a destroyed first
        // one.
        if (spriteRenderers == null || spriteRenderers.Length == 0 || !spriteRenderers[0]) return;
        spriteRenderers[0].color = Color.white;
    }

    void SmoothRestoreColor() {
        if (gameObject.activeInHierarchy) {
            StopAllCoroutines();
            StartCoroutine(LerpToBlack(1.0f));
        }
    }

    IEnumerator FlashHighlight() {
        if (spriteRenderers == null || spriteRenderers.Length == 0 || !spriteRenderers[0]) yield break;

        // Each pass fades between weight 0.5 and full white; if red is at most 0.25 (half of
        // grey's 0.5) it goes to 0.5 first, otherwise to white first.
        bool flashDirection = spriteRenderers[0].color.r > Color.grey.r * 0.5f;

        while (true) {
            if (!flashDirection) {
                yield return StartCoroutine(LerpToBlack(0.5f));
                flashDirection = true;
            }

            if (flashDirection) {
                yield return StartCoroutine(LerpToBlack( 1.0f));
                flashDirection = false;
            }
                
            yield return null;
        }
    }

    IEnumerator LerpToBlack(float targetWeight) {
        if (spriteRenderers == null || spriteRenderers[0] == null) yield break;

        float currentWeight = spriteRenderers[0].color.r;

        // The weight moves 1 per second toward the target and is clamped to land exactly on it,
        // which ends the loop; from 1.0 to 0.5 takes about half a second.
        while (currentWeight != targetWeight) {
            if (targetWeight > currentWeight) {
                currentWeight = Mathf.Clamp(currentWeight + Time.deltaTime,  0, targetWeight);
            } else {
                currentWeight = Mathf.Clamp(currentWeight - Time.deltaTime,  targetWeight, 1);
            }
            
            // Weight 0 is black and 1 is white; the starting weight is read back from the first
            // sprite's red channel.
            GameCamera.ChangeColor(spriteRenderers, Color.Lerp(Color.black, Color.white, currentWeight));
            yield return null;
        }
    }

}
