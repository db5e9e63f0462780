/*
 * Describes one stage area: its three depth layers, movement bounds and ghosts, plus the music,
 * sky, fog, footstep sound and clip depth to apply when it is shown. InitCache gathers children
 * and derives the move bounds from the AreaEnd_L and AreaEnd_R markers. Init then assigns render
 * layers and initializes gimmicks and ghosts in a fixed order. OnStartShowArea pushes the area's
 * settings to the audio manager, shader globals and main camera. OnEnterArea and OnExitArea
 * bracket a timed visit record that is saved to stats. Per-channel flags let other code open
 * either camera wall, which recomputes the camera bounds when this is the current area.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx.Async;

public class StageArea : CacheBehaviour {
    /// <summary>
    /// Read by OnEnable: when false, GameScene is asked to change its margin.
    /// </summary>
    [SerializeField, HideInInspector]
    public bool canMoveFront = true;

    [SerializeField] float mCameraRightOffset = 85;
    [SerializeField] float mCameraLeftOffset = 85;
    [SerializeField] Transform mStageBack;
    [SerializeField] Transform mStageCenter;
    [SerializeField] Transform mStageFront;
    /// <summary>
    /// Filled by InitCache from the two AreaEnd markers and widened by the camera offsets in
    /// CalcCameraBounds.
    /// </summary>
    [SerializeField] Bounds mMoveBounds;

    /// <summary>
    /// Rebuilt in InitCache from every GhostBase found under this area, so that Init can initialize
    /// each ghost.
    /// </summary>
    [SerializeField] GhostBase[] mAreaGhosts;

    [EnumString(typeof(BgmList))]
    public string mAreaBgm = BgmList.Non.ToString();

    [EnumString(typeof(SkyType))]
    public string mAreaSky = SkyType.Default.ToString();

    [EnumString(typeof(FogDustType))]
    public string mAreaFogDust = FogDustType.Outdoor.ToString();

    [EnumString(typeof(SeList))]
    public string mAreaFootStepSe = SeList.Non.ToString();
    public float mClipDepth = 1;
    [Restrict(typeof(ISwitch))]
    public CacheBehaviour mEntryOpenGate;
    public SceneDemo mEntryDemo;
    /// <summary>
    /// Progress name cleared after the entry demo finishes. If it is already done when Init runs,
    /// the demo is killed and marked played.
    /// </summary>
    [EnumString(typeof(StageProgress))]
    public string mEntryDemoClearedProgress;


    [SerializeField] ColdStorage mColdStorage;

    //列車の振動機能のオンオフ
    public bool mUseTrainQuake = false;

    //カメラのX座標を固定
    public bool mIsFixedCamera = false;

    //カメラのX座標を固定する場合の値
    public float mFixedCameraPosX = 0f;

    //背景をクリップする深度
    public float mClipDepthBack = 0.0f;

    /// <summary>
    /// Z used for the centre of the camera bounds in SetupCameraBounds.
    /// </summary>
    const float mNormalLayerZ = -164f;

    public void PlayAreaBgm() {
        // The -1 fallback marks a name that does not parse, and such a name stops the BGM instead
        // of playing it.
        BgmList eAreaBgm = KuuEnum.Parse(this.mAreaBgm, (BgmList)(-1));
        if((int)eAreaBgm != -1) {
            AudioManager.gi().PlaySimpleLoopBgm(this.mAreaBgm, -1f, false);
            return;
        }
        AudioManager.gi().StopBgm();
    }

    public override bool InitCache() {
        BgmList eAreaBgm;
        // Normalizes mAreaBgm to a parsed BgmList name, with Non as the fallback, and stores that
        // name back in the field.
        KuuEnum.TryParse(out eAreaBgm, mAreaBgm, BgmList.Non);
        this.mAreaBgm = eAreaBgm.ToString();

        this.mStageBack = KuuComp.TryGetChild<Transform>(this, "StageBack");
        this.mStageCenter = KuuComp.TryGetChild<Transform>(this, "StageCenter");
        this.mStageFront = KuuComp.TryGetChild<Transform>(this, "StageFront");

        // A layer root that exists but is inactive counts as absent, so IsCanMoveToLayer refuses
        // that layer and Init leaves its render layer alone.
        if(this.mStageBack && ! this.mStageBack.gameObject.activeSelf)
            this.mStageBack = null;
        if(this.mStageCenter && ! this.mStageCenter.gameObject.activeSelf)
            this.mStageCenter = null;
        if(this.mStageFront && ! this.mStageFront.gameObject.activeSelf)
            this.mStageFront = null;

        // Both end markers are read with GetChild, unlike the optional layer roots, and their
        // positions become the corners of mMoveBounds.
        var l_end = KuuComp.GetChild<Transform>(this, "AreaEnd_L").position;
        var r_end = KuuComp.GetChild<Transform>(this, "AreaEnd_R").position;

        // Each remaining layer root is moved to its layer's object depth, for example Back to
        // local z 0 and Front to -211.
        if(this.mStageBack) { KuuTrans.localZ(this.mStageBack, StageLayer.Back.objectZ); }
        if(this.mStageCenter) { KuuTrans.localZ(this.mStageCenter, StageLayer.Center.objectZ); }
        if(this.mStageFront) { KuuTrans.localZ(this.mStageFront, StageLayer.Front.objectZ); }
        this.mMoveBounds = KuuBounds.CreateFrom2Poses(l_end, r_end);

        List<GhostBase> ghosts = new List<GhostBase>();
        KuuTrans.RecursiveProcess(this.transform, (tr) => {
            var ghost_com = tr.GetComponent<GhostBase>();
            if(ghost_com != null) {
                ghosts.Add(ghost_com);
            }


            // If several ColdStorage components exist, the last one visited is kept.
            if(tr.TryGetComponent<ColdStorage>(out var cold_storage)) {
                this.mColdStorage = cold_storage;
            }
        }, true);

        this.mAreaGhosts = ghosts.ToArray();

        return true;
    }

    public void Init() {
        if(this.mStageBack) {
            KuuTrans.RecursiveProcess(this.mStageBack, (x) => { this.ChangeLayer(x, StageLayer.Back.Layer);}, true);
        }
        if(this.mStageCenter) {
            KuuTrans.RecursiveProcess(this.mStageCenter, (x) => { this.ChangeLayer(x, StageLayer.Center.Layer); }, true);
        }
        if(this.mStageFront) {
            KuuTrans.RecursiveProcess(this.mStageFront, (x) => { this.ChangeLayer(x, StageLayer.Front.Layer); }, true);
        }

        // The area is forced active while its children initialize and is then restored to its
        // previous active state, so Init also covers an area that is currently hidden.
        bool is_self_active = this.gameObject.activeSelf;
        this.gameObject.SetActive(true);
        // Gates are initialized first, then SwitchAnd, then ghosts and the other gimmicks, with
        // HouseLivingEntry last. Each kind gets its own full pass, so the order holds across the
        // whole hierarchy.
        KuuTrans.RecursiveProcess(this.transform, (trans) => {
            if(trans.TryGetComponent<GateController>(out var gate_control_script)) {
                gate_control_script.Init();
            }
        }, true);

        KuuTrans.RecursiveProcess(this.transform, (trans) => {
            if(trans.TryGetComponent<SwitchAnd>(out var switch_and)) {
                switch_and.Init();
            }
        }, true);

        foreach(var ghost in this.mAreaGhosts) {
            ghost.Init();
        }

        KuuTrans.RecursiveProcess(this.transform, (trans) => {
            if(trans.TryGetComponent<Hedge>(out var hedge_script)) {
                hedge_script.Init();
            }

            if(trans.TryGetComponent<VendingMachineSoldout>(out var machine_script)) {
                machine_script.Init();
            }

            if(trans.TryGetComponent<PlantDry>(out var plant_script)) {
                plant_script.Init();
            }

            if(trans.TryGetComponent<PlaceArea>(out var place_area_script)) {
                place_area_script.Init();
            }

            if(trans.TryGetComponent<FromMonkeyToHumanButton>(out var monkey_button_script)) {
                monkey_button_script.Init();
            }

            if(trans.TryGetComponent<LandingHoldSwitch>(out var landing_switch)) {
                landing_switch.Init();
            }

            if(trans.TryGetComponent<LivingTapCode>(out var living_terminal)) {
                living_terminal.Init();
            }

            if(trans.TryGetComponent<TV>(out var tv_script)) {
                tv_script.Init();
            }

            if(trans.TryGetComponent<DemoCallArea>(out var demo_call_area)) {
                demo_call_area.Init();
            }

            if(trans.TryGetComponent<MovingBaggageBox>(out var moving_baggage_box)) {
                moving_baggage_box.Init();
            }

            if(trans.TryGetComponent<Breaker>(out var breaker)) {
                breaker.Init();
            }

            if(trans.TryGetComponent<Station_TrainSeat>(out var station_train_seat)) {
                station_train_seat.Init();
            }

            if (trans.TryGetComponent<TrainBackCtrl>(out var train_back_ctrl)) {
                train_back_ctrl.Init();
            }

            if(trans.TryGetComponent<RoomLampSwitch>(out var lamp_switch)) {
                lamp_switch.Init();
            }
        }, true);
        //リビング入場ギミック初期化
        KuuTrans.RecursiveProcess(this.transform, (trans) => {
            if(trans.TryGetComponent<HouseLivingEntry>(out var living_entry)) {
                living_entry.Init();
            }
        }, true);
        this.gameObject.SetActive(is_self_active);

        //もう既に入場デモを見ているかどうかの確認、見ていたら、即死させる
        if(this.mEntryDemo != null && GameScene.Instance.IsDoneProgress(mEntryDemoClearedProgress)) {
            this.mEntryDemo.KillAndFlagPlayed();
        }
    }

    /// <summary>
    /// Moves a stage object onto the render layer of its stage layer.
    /// </summary>
    void ChangeLayer(Transform t, int layer) {

        if(t == null) {
            return;
        }

        //レイヤー変更対象外のとき
        if(t.gameObject.layer == (int)KuuLayers.SE || t.gameObject.layer == (int)KuuLayers.FX
            || t.gameObject.layer == (int)KuuLayers.Demo || t.gameObject.layer == (int)KuuLayers.CommFig
            || t.gameObject.layer == (int)KuuLayers.Demo2 || t.gameObject.layer == (int)KuuLayers.ColBack) {
            return;
        }

        // Anything that is not on a stage layer or Default is still moved, but a warning is logged
        // first.
        if(t.gameObject.layer != (int)KuuLayers.StageBack
            && t.gameObject.layer != (int)KuuLayers.StageFront
            && t.gameObject.layer != (int)KuuLayers.StageCenter
            && t.gameObject.layer != (int)KuuLayers.Default) {
            Debug.LogWarningFormat("Layered Stage obj[{0}] has unexpected layer: {1}",
                t.gameObject, layer);
        }

        t.gameObject.layer = layer;

        return;
    }

    void OnEnable() {
        // A front-locked area asks GameScene for a changed margin each time this object is
        // enabled.
        GameScene.Instance.ChangeMargin(!this.canMoveFront);
    }

    RecordArea mRecordArea;

    /// <summary>
    /// エリアに入った時に呼ばれる
    /// </summary>
    public void OnEnterArea() {
        // Entering twice without an exit only logs an error, and the old record is replaced
        // without being saved.
        if(mRecordArea != null) {
            Debug.LogErrorFormat(this, "エリアに入場した時に既にRecordAreaが存在します");
        }
        mRecordArea = new RecordArea() {
            mEnterTime = StatsSaveData.gi().mGameTime,
        };
    }

    /// <summary>
    /// エリアから出た時に呼ばれる
    /// </summary>
    public void OnExitArea() {
        // Cold storage is notified even when no visit record exists.
        if(mColdStorage) { mColdStorage.OnExitArea(); }

        if(mRecordArea == null) {
            Debug.LogErrorFormat(this, "エリアを退場するのにRecordAreaがnullだった");
            return;
        }
        mRecordArea.mExitTime = StatsSaveData.gi().mGameTime;

        // The record is stored under the level name and this object's name, then cleared so the
        // next OnEnterArea starts fresh.
        StatsSaveData.gi().PushRecordArea(Global.gi().GetLevelName(), this.gameObject.name, mRecordArea);

        mRecordArea = null;
    }

    /// <summary>
    /// 当該Areaが表示された時に呼ばれる、Stage構築時にも使う
    /// </summary>
    public void OnStartShowArea(bool is_play_area_bgm = true) {
        // Stage construction can pass false to keep the current music while the other area
        // settings are applied.
        if(is_play_area_bgm) { PlayAreaBgm(); }
        SetupCameraBounds();
        this.SetClipDepth();

        //Skyの変更
        MainCamera.gi().GetSkyCtrl().ChangeSky(this.mAreaSky);
        //Fog Dustの変更
        MainCamera.gi().GetFogDustCtrl().ChangeFogType(this.mAreaFogDust);

        //列車背景の設定
        if(this.mUseTrainQuake == true && GameScene.Instance.IsDoneProgressEnum(StageProgress.Station_ClearGirlInTrain) == false) {
            var tr_back_ctrl = this.FindTrainBackCtrl();
            MainCamera.gi().EnableTrainQuake();
            MainCamera.gi().RegisterTrainBack(tr_back_ctrl.transform);
        }
        else {
            MainCamera.gi().DisableTrainQuake();
            MainCamera.gi().ClearTrainBack();
        }
    }

    public async UniTask TryStartEntryDemo() {
        // Plays only once. After the demo, the optional gate is opened and then the progress is
        // cleared, which also lets Init kill the demo on later loads.
        if(this.mEntryDemo != null && this.mEntryDemo.IsPlayed() == false) {
            await this.mEntryDemo.StartDemo(NovelViewType.Balloon);

            if(this.mEntryOpenGate != null) {
                await (mEntryOpenGate as ISwitch).ActivateAsync();
            }

            GameScene.Instance.ClearProgress(mEntryDemoClearedProgress);
        }
    }

    //背景のクリップ深度を設定する
    void SetClipDepth() {
        // These are shader globals, so the values reach every material that reads them, not only
        // this area's materials.
        Shader.SetGlobalFloat("_ClipDepth", this.mClipDepth);
        Shader.SetGlobalFloat("_ClipDepthBack", this.mClipDepthBack);
    }

    void SetupCameraBounds() {
        Bounds bounds;

        //固定カメラ
        if(this.mIsFixedCamera == true) {
            // A near-zero width pins the camera x to mFixedCameraPosX.
            var fixed_bounds_size = new Vector3(0.01f, 0f, 0f);
            bounds = new Bounds(new Vector3(this.mFixedCameraPosX, 0f, mNormalLayerZ), fixed_bounds_size);
        }
        //移動可能なカメラ
        else {
            float leftX, rightX;
            // Example: if mMoveBounds x runs from -415 to 415 and both offsets are 85, left is
            // -500 and right is 500. The bounds are then centred on 0 with width 1000, and after
            // 480 is subtracted the camera may move between -260 and 260.
            CalcCameraBounds(out leftX, out rightX);

            bounds = new Bounds(new Vector3((leftX + rightX) * 0.5f, 0, mNormalLayerZ),
                new Vector3(rightX - leftX, 0, 0));

            //1対の壁を作る
            bounds.size -= ((Vector3.right * 240) * 2);
        }

        //片方の壁を作らない
        if(this.mIsValidRightCameraBounds.Values.Any(x => !x)) {
            bounds.max += Vector3.right * 1000000;
        }

        if(this.mIsValidLeftCameraBounds.Values.Any((x) => !x)) {
            bounds.min -= Vector3.right * 1000000;
        }
        MainCamera.gi().poser.SetPosBounds(bounds);
    }

    /// <summary>
    /// Returns the x range the camera may see before the walls are applied. SetupCameraBounds calls
    /// it only for a moving camera.
    /// </summary>
    void CalcCameraBounds(out float left, out float right) {
        //固定カメラ
        if (this.mIsFixedCamera) {
            // orthographicSize is half the view height, so scaling it by the screen aspect gives
            // half the visible width.
            var camera_width_half = Camera.main.orthographicSize * Screen.width / Screen.height;
            left = this.mFixedCameraPosX - camera_width_half;
            right = this.mFixedCameraPosX + camera_width_half;
            return;
        }
        //移動可能なカメラ
        left = this.mMoveBounds.min.x - this.mCameraLeftOffset;
        right = this.mMoveBounds.max.x + this.mCameraRightOffset;
    }

    /// <summary>
    /// Walks up from trans to the nearest StageArea and reports whether it is this one. A nested
    /// area therefore owns its own children, and the walk gives up after 10000 steps.
    /// </summary>
    public bool IsInThisArea(Transform trans) {
        Transform parent_t = trans;
        for(int i = 0; i < 10000; i++) {
            if(parent_t == null) {
                return false;
            }

            var area_script = parent_t.GetComponent<StageArea>();
            if(area_script != null) {
                return area_script == this;
            }

            parent_t = parent_t.parent;
        }

        return false;
    }

    /// <summary>
    /// Returns the nearest StageArea on obj or its ancestors, or null when none is found within
    /// 10000 steps.
    /// </summary>
    public static StageArea TryFindInParent(Component obj) {
        var trans = obj.transform;
        for(var i = 0; i < 10000; i++) {
            if(trans == null) {
                break;
            }
            if(trans.TryGetComponent<StageArea>(out var result)) {
                return result;
            }

            trans = trans.parent;
        }

        return null;
    }

    /// <summary>
    /// Same lookup as TryFindInParent, so it also returns null when nothing is found.
    /// </summary>
    public static StageArea FindInParent(Component obj) {
        return TryFindInParent(obj);
    }

    public bool IsCanMoveToLayer(StageLayer next_layer) {
        // A layer is reachable only if its root survived InitCache, meaning it exists and was
        // active.
        if(next_layer == StageLayer.Back && this.mStageBack == null) {
            return false;
        }
        if (next_layer == StageLayer.Center && this.mStageCenter == null) {
            return false;
        }
        if (next_layer == StageLayer.Front && this.mStageFront == null) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Picks the first present root in Back, Center, Front order and maps its GameObject layer to a
    /// StageLayer. That layer must already be a stage layer, as Init sets it, because GetByLayer
    /// matches by layer number.
    /// </summary>
    public StageLayer GetDefaultLayer() {
        return StageLayer.GetByLayer(
            (this.mStageBack != null ? mStageBack
            : this.mStageCenter != null ? mStageCenter
            : mStageFront).gameObject.layer
            );
    }

    public Transform GetLayerTrans() {
        return GetLayerTrans(GetDefaultLayer());
    }

    public Transform GetLayerTrans(StageLayer layer) {
        if(layer == StageLayer.Back) {
            return mStageBack;
        }
        if(layer == StageLayer.Center) {
            return mStageCenter;
        }
        if(layer == StageLayer.Front) {
            return mStageFront;
        }
        // Reached only for a StageLayer instance other than the three statics, since the
        // comparison is by reference.
        Debug.LogError("Unreachable");
        return null;
    }

    public SeList GetFootStepSe() {
        SeList eFootStepSe;
        // A name that does not parse yields Non.
        if(!KuuEnum.TryParse(out eFootStepSe, this.mAreaFootStepSe, SeList.Non)) {
            return SeList.Non;
        }
        return eFootStepSe;
    }

    /// <summary>
    /// Per-channel wall flags. A channel that has never reported is absent and does not affect the
    /// walls.
    /// </summary>
    Dictionary<eValidCameraBoundsChannel, bool> mIsValidRightCameraBounds = new Dictionary<eValidCameraBoundsChannel, bool>();
    Dictionary<eValidCameraBoundsChannel, bool> mIsValidLeftCameraBounds = new Dictionary<eValidCameraBoundsChannel, bool>();

    public void ValidateRightCameraBounds(eValidCameraBoundsChannel channel) {
        this.mIsValidRightCameraBounds[channel] = true;
        // Bounds are recomputed only for the current area. Other areas pick up the change in
        // OnStartShowArea.
        if(GameScene.Instance.CurrentStageArea == this) {
            this.SetupCameraBounds();
        }
    }

    public void InvalidateRightCameraBounds(eValidCameraBoundsChannel channel) {
        this.mIsValidRightCameraBounds[channel] = false;
        if(GameScene.Instance.CurrentStageArea == this) {
            this.SetupCameraBounds();
        }
    }

    public void ValidateLeftBounds(eValidCameraBoundsChannel channel) {
        this.mIsValidLeftCameraBounds[channel] = true;
        if(GameScene.Instance.CurrentStageArea == this) {
            this.SetupCameraBounds();
        }
    }

    public void InvalidateLeftBounds(eValidCameraBoundsChannel channel) {
        this.mIsValidLeftCameraBounds[channel] = false;
        if(GameScene.Instance.CurrentStageArea == this) {
            this.SetupCameraBounds();
        }
    }

    public TrainBackCtrl FindTrainBackCtrl() {
        // OnStartShowArea uses this child only when train shake is enabled.
        return KuuComp.GetChild<TrainBackCtrl>(this, "TrainBackGround");
    }

    //エリアのBGMを変更する
    public void ChangeAreaBgm(string area_bgm) {
        // Only stores the name; the music changes at the next PlayAreaBgm or OnStartShowArea.
        this.mAreaBgm = area_bgm;
    }
}
