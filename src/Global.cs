/*
 * Lazily creates and keeps a single Global object that loads the save data, applies display,
 * quality and audio settings, sets up input bindings and localization, and runs the shared
 * managers each frame. gi() spawns the Global prefab from Resources and adds this component, whose
 * Awake does all of this setup before gi() returns. Save work runs through one dirty flag:
 * NeedSave and the version upgrade set it, Save writes and clears it, and SaveIfNeed writes only
 * when it is set. Key rebinds and resets are written to disk at once through Save.
 */
using UniRx.Async;
using Kuu;
using Kuu.Controller.InputSystem;
using UnityEngine;

public class Global : GlobalBase
{
    /// <summary>
    /// Assigned only after AddComponent returns in gi(). A second Global whose Awake sees it
    /// already set destroys its own GameObject.
    /// </summary>
    static Global instance;

    SaveData mSaveData;
    /// <summary>
    /// Dirty flag read by IsNeedSave and SaveIfNeed. Nothing writes to disk just because it is set.
    /// </summary>
    bool mIsNeedSave = false;
    public SaveData saveData{get{return mSaveData;}}

    TimeManager mTimeManager;
    DebugManager mDebugManager;

    GlobalReference mGlobalReference;

    OverlayPanel mOverlayPanel;
	public static Global Instance
	{
		get { return gi(); }
	}

    public const string cUnityAdsGameId = "FIXME";
    public const string cAdUnitIdBanner = "AD_UNIT_ID_PLACEHOLDER";
	public override SaveDataBase SaveDataBase
	{
		get { return mSaveData; }
	}

    /// <summary>
    /// Guards against re-entry: a gi() call made while the prefab is still being built logs an
    /// error and returns null instead of spawning a second prefab.
    /// </summary>
    static bool isCreatingInstance = false;
    public static Global gi()
    {
        // Uses Unity's object truth test, so a destroyed instance also counts as missing and is
        // created again.
        if (!instance)
        {
            if (isCreatingInstance)
            {
                Debug.LogErrorFormat("Circular refelence to Global.gi()");
                return null;
            }

            isCreatingInstance = true;
            
            Transform ins_parent = Instantiate(Resources.Load<GameObject>("Prefab/Global/Global")).transform;
            ins_parent.gameObject.name = "Global";

            // AddComponent runs Awake before it returns, so Awake sees instance still null and
            // does the full setup. Any gi() call from inside that setup hits the
            // isCreatingInstance guard.
            instance = ins_parent.gameObject.AddComponent<Global>();
            instance.enabled = true;

            isCreatingInstance = false;
        }
        return instance;
    }

    protected override void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        DontDestroyOnLoad(this);

        base.Awake();

        Application.targetFrameRate = 60;

        bool success = MyLocalize.InitAndLoadAll();
        if (!success) {
            Debug.LogError("Cannot load localize dictionary");
        }

        // The save path must be set before LoadSaveData reads from it.
        KuuSave.InitSavePath();

        LoadSaveData();
        // Old data is backed up before it is upgraded, so the file from before the upgrade
        // survives. The upgrade only sets the dirty flag and does not write.
        if (mSaveData.IsOldVersion())
        {
            BackupSaveData();
            UpgradeSaveDataVersion();
        }
		// Runs after any upgrade so the upgraded values are the ones applied.
		ApplySaveSettingsAll();
        

        // Save uses mOverlayPanel, so saving only works once this line has run.
        mGlobalUi = gameObject.AddComponent<GlobalUi>();
        mOverlayPanel = mGlobalUi.GetCanvasRoot().GetChild<OverlayPanel>("OverlayPanel");
        mTimeManager = gameObject.AddComponent<TimeManager>();
		mDebugManager = gameObject.AddComponent<DebugManager>();
	
		mGlobalReference = this.GetChild<GlobalReference>("GlobalReference");

        // Input設定を初期化
        MyInput.gi().SetInputStyleKeyPad();
        // The controls must be set up before the saved rebinding list is applied on the next line.
        MyInput.gi().InitInputSystemControls<MainControls>("Main");

        // キーアサイン情報をセーブデータから取得して適用する
		MyInput.gi().ApplyRebindingList(mSaveData.mInputConfigs);

        // キーアサインの変更をセーブデータに保存する設定
        MyInput.gi().OnRebinded.AddListener(OnInputSystemRebinded);
        // キーアサインのリセットの変更をセーブデータに保存する設定
        MyInput.gi().OnRebindReset.AddListener(OnInputSystemRebindReset);

        // ローカライズファイルをリソースからロードし、ローカライザに適用するタスクを開始する
       WaitLoadLocalizeAndApplyLocale().Forget();

        // Reads the title from MyLocalize, which InitAndLoadAll loaded earlier in Awake.
        ApplyWindowTitle();
		mGlobalReference.Init();
    }

    private void ApplyWindowTitle()
    {
        this.ChangeWindowTitle(MyLocalize.Get("MainMessage", "Application/Title") + $" ver{Application.version}");
    }

    /// <summary>
    /// Waits a fixed 3 seconds, not for an actual load-complete signal, then applies the locale to
    /// all localizers. Awake starts it with Forget and does not wait for it.
    /// </summary>
    async UniTask WaitLoadLocalizeAndApplyLocale()
    {
        // ローカライズデータがロードされてパースされるまで数秒かかるはずなのである程度待つ
        await KuuTime.Wait(3f);

        MyLocalize.ApplyAllLocalizerNow();
    }

    public void ResetSaveData()
    {
        // Replaces the data in memory only. It neither writes to disk nor sets the dirty flag.
        mSaveData = new SaveData();
    }
    void BackupSaveData()
    {
        KuuSave.BackupSaveData(mSaveData);
    }
    void LoadSaveData()
    {
        // ロードを試行し、ロードできなかった場合は初回起動とみなす
        KuuSave.LoadSaveData(ref mSaveData);
    }
    /// <summary>
    /// Writes immediately, clears the dirty flag, and starts the overlay saving indicator.
    /// </summary>
    public void Save()
    {
        KuuSave.SaveSaveData(mSaveData);
        mIsNeedSave = false;
        mOverlayPanel.StartSaving();
    }
    public void NeedSave() {
        mIsNeedSave = true;
    }
    public bool IsNeedSave() {
        return mIsNeedSave;
    }
    public void SaveIfNeed() {
        if (IsNeedSave())
            Save();
    }

    void UpgradeSaveDataVersion()
    {
        mSaveData.UpgradeVersion();
        mIsNeedSave = true;
    }

    /// <summary>
    /// Per-frame order: base update first, then time, then debug.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // 全体更新
        mTimeManager.ExecUpdate();
		mDebugManager.ExecUpdate();
    }

	public bool IsQualityGrEq(eGameQualityLevel level) {
		// Compares enum ordinals, so a higher quality level counts as greater or equal. It reads
		// SaveData.gi() rather than mSaveData.
		return (SaveData.gi().mGameQualityLevel >= level);
	}

	public int GetCurrentLevelIdx() {
		return GetProductLevelIdx(GetLevelName());
	}

	public static int GetProductLevelIdx(string level_name) {
		return KuuArray.IndexOf(Cons.cProductLevels, level_name);
	}

	public static bool IsProductLevel(string level_name) {
		return KuuArray.ContainsValue(Cons.cProductLevels, level_name);
	}

	public static bool IsProductPlayLevel(string level_name) {
		// Excludes the first entry of Cons.cProductLevels. Only levels at index 1 or later count
		// as play levels.
		return IsProductLevel(level_name) && GetProductLevelIdx(level_name) >= 1;
	}

    public GlobalReference GetGlobalReference()
    {
        return mGlobalReference;
    }

    public static Vector2Int GetResolution(eResolution resolution) {
		switch (resolution) {
			case eResolution._2560_1440:
				return new Vector2Int(2560, 1440);
			case eResolution._1920_1080:
				return new Vector2Int(1920, 1080);
			case eResolution._1600_900:
				return new Vector2Int(1600, 900);
			case eResolution._1440_810:
				return new Vector2Int(1440, 810);
			case eResolution._1366_768:
				return new Vector2Int(1366, 768);
			case eResolution._1280_720:
				return new Vector2Int(1280, 720);
			case eResolution._960_540:
				return new Vector2Int(960, 540);
			// An unlisted value logs an error and falls back to 1920x1080.
			default:  
				Debug.LogErrorFormat($"parameter is not found for Resolution:[{resolution}]");
                return new Vector2Int(1920, 1080);
		}
	}

	public static void ApplyResolution(eResolution resolution, bool is_full_screen) {
        Vector2Int size = GetResolution(resolution);	
        bool last_is_full_screen = Screen.fullScreen;
        Screen.SetResolution(size.x, size.y, is_full_screen);
	}

	/// <summary>
	/// Returns the largest listed resolution that fits inside the main window's display in both
	/// width and height.
	/// </summary>
	public static eResolution CalcMaxFitResolutionForDisplay()
    {
		Vector2Int display_size = new Vector2Int(Screen.mainWindowDisplayInfo.width, Screen.mainWindowDisplayInfo.height);
		// Relies on the enum running from largest to smallest. For a 1600x900 display, 2560x1440
		// and 1920x1080 fail, so 1600x900 is returned.
		for (eResolution resolution = eResolution._2560_1440; resolution <= eResolution._960_540; ++resolution) {
			Vector2Int size = GetResolution(resolution);	
			if (size.x <= display_size.x && size.y <= display_size.y) {
				return resolution;
			}
		}
		// Reached only when even 960x540 does not fit the display.
		return eResolution._1280_720;
    }

    public void DumpCurrentSaveDataAndReset() {
        DumpCurrentSaveData();
        ResetPlayAndStatsData();
    }
    public void DumpCurrentSaveData() {
        var save = SaveData.gi();
        var now = System.DateTime.Now;
        // A 14-digit timestamp: 4-digit year, then 2 digits each for month, day, hour, minute and
        // second. Dumps made within the same second share one name.
        var filename = now.Year.ToString("D4") + now.Month.ToString("D2") + now.Day.ToString("D2") + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
        var serial = KuuSerialize.Serialize(save);
        // PlayLog is relative to the process working directory. The dump writes both a binary file
        // and an XML copy there.
        if (!System.IO.Directory.Exists("PlayLog")) {
            System.IO.Directory.CreateDirectory("PlayLog");
        }
        var file = "PlayLog/" + filename + ".save_data";
        KuuFile.SaveBytes(file, serial);
        KuuSerialize.OutSerializeXml(save, "PlayLog/" + filename + ".save_data.xml");
        Debug.Log("dump play data to " + file);
    }

    /// <summary>
    /// Clears the play and stats parts of the save, then writes to disk at once.
    /// </summary>
    public void ResetPlayAndStatsData() {
        SaveData.gi().ResetPlaySaveData();
        SaveData.gi().ResetStatsSaveData();
        this.Save();
    }

    //
    // input system
    //
    void OnInputSystemRebinded(IInputSystemConfig config) {
        // A save without a rebinding list gets a new empty one before the update, so the first
        // rebind has a list to go into.
        var list = mSaveData.mInputConfigs;
        if (list == null) {
            list = new System.Collections.Generic.List<Kuu.Controller.InputSystem.InputSystemConfig>();
            mSaveData.mInputConfigs = list;
        }
        KuuInputSystem.UpdateRebindingList(mSaveData.mInputConfigs, new InputSystemConfig(config));
        this.Save();
	}
    /// <summary>
    /// Applies every reset config, then writes once at the end instead of once per config.
    /// </summary>
    void OnInputSystemRebindReset(System.Collections.Generic.List<IInputSystemConfig> configs) {
        var list = mSaveData.mInputConfigs;
        if (list == null) {
            list = new System.Collections.Generic.List<Kuu.Controller.InputSystem.InputSystemConfig>();
            mSaveData.mInputConfigs = list;
        }
        foreach (IInputSystemConfig config in configs) {
            KuuInputSystem.UpdateRebindingList(mSaveData.mInputConfigs, new InputSystemConfig(config));
        }
        this.Save();
    }

    // セーブデータを適用する(起動時と、オプション変更時に呼ぶ)
    public void ApplySaveSettingsAll() {
		// Order: resolution and full-screen mode, then the quality level cast from its enum, then
		// the audio mixer.
		ApplyResolution(mSaveData.mResolution, mSaveData.mIsFullScreen);
		QualitySettings.SetQualityLevel((int)mSaveData.mGameQualityLevel);

		// sound settings
		AudioManager.gi().ApplySettingsToMixer();
    }
}
