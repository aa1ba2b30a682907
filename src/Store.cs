/*
 * A storage building that joins storeList and shows a fill sprite on its "good" child, reflecting
 * how full the player's stock of its resource is.
 */
using System.Collections.Generic;

using UnityEngine;

public class Store : CityBuilding {
    public static readonly List<Store> storeList = new List<Store>();

    public ResourceType type;
    [HideInInspector]
    public PStore stores;

    UnitComponent uc;

    SpriteRenderer _goodSprite;

    public int goodAmount;

    public StorageData data {
        get { return _data as StorageData; }
    }

    public PStore pData {
        get { return _pData as PStore; }
    }

    override protected void createProfile() {
        _pData = new PStore();
        pData.type = data.resorceType;
    }

    SpriteRenderer goodSprite {
        get {
            if (!_goodSprite) {
                // The child is looked up once and cached; if it is missing, the lookup repeats on
                // every access.
                Transform goodTrans = transform.Search("good");
                if (goodTrans) {
                    _goodSprite = goodTrans.GetComponent<SpriteRenderer>();
                }
            }

            return _goodSprite;
        }
    }

    override protected void Awake() {
        base.Awake();
        uc = GetComponent<UnitComponent>();
    }

    override protected void Start() {
        base.Start();
        RefreshGoodAmount();
    }

    public void RefreshGoodAmount() {
        if (!goodSprite) return;

        // A store with no profile yet, or a stored level of -1, shows nothing.
        if (stores == null || stores.level == -1) {
            goodAmount = 0;
        } else {
            // Empty stock shows 0; otherwise the fill ratio is lerped from 1 to 3 and truncated,
            // so half full gives 2 and full, or over full since Lerp clamps, gives 3.
            goodAmount = 
                ((PPlayer.resources[type] == 0) ? 0 :
                    (int)Mathf.Lerp(1, 3, 
                        (float)PPlayer.resources[type] / (float)Production.resourceLimits[type]));
        }

        // The index is clamped to the sprites available on the UnitComponent.
        goodSprite.sprite = uc.sprites[Mathf.Clamp(goodAmount, 0, uc.sprites.Length - 1)];
    }

    public void SetStore() {
        stores = pData;
        type = data.resorceType;

        // The Contains check keeps repeated calls from adding duplicates.
        if (!storeList.Contains(this)) {
            storeList.Add(this);
        }
    }

    public override void OnConstructionFinished() {       
        base.OnConstructionFinished();
        SetStore();
        RefreshGoodAmount();
    }

    protected override void OnLoaded() {
        base.OnLoaded();
        RefreshGoodAmount();
        SetStore();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        
        if (storeList.Contains(this)) {
            storeList.Remove(this);
        }
    }
}
