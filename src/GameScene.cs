/*
 * Runs one level scene. On Awake it applies the GameSceneInitInfo to save data, initializes the
 * player, the areas and the camera, and leaves only the start area active. Start then picks the
 * first state on the Sm state machine. Each frame Update runs the current Exe* state: ExePlayable
 * watches input and hands off to the tutorial, collection, pause, demo or staff-roll states, which
 * return to ExePlayable when they finish. Area changes run as Sm tasks that cover the screen, swap
 * the active StageArea, move the player and camera, and uncover the screen. mCurrentStageArea is
 * the area being shown and mPlayerStageArea is the area holding the player; only
 * ShowStageAreaAsDemo lets them differ.
 */
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Serialization;

public class GameScene :
	SingletonMonoBehaviour<GameScene>,
	IUseSm,
	IUseStartDemo
{
	/// <summary>
	/// Rebuilt by InitCache from the StageArea components on the direct children of Main, in
	/// hierarchy order. FindArea, FindStageArea and FindActiveArea scan it linearly, so the first
	/// match wins.
	/// </summary>
	[SerializeField] private StageArea[] mStageAreaArray;
	[HideInInspector] public StageArea mStageFirstArea;
	/// <summary>
	/// Played by StartLevel when the level starts in its first area with an entry demo requested.
	/// If null, the level goes straight on to the staff roll or play.
	/// </summary>
	public SceneDemo mStageFirstDemo;

	[SerializeField] private Transform mMainObj;
	[SerializeField] private FadeEffect mFadeEffect;
	[SerializeField] private Transform mStageMargin;
	[SerializeField] private Monologue mMonologue;
	public StageInfo mStageInfo;
	[SerializeField] private Canvas mUiRootGame;
	[SerializeField] private TalkCtrl mTalkCtrl;
	[SerializeField] private DemoManager mDemoManager;
	/// <summary>
	/// GetSmKeeper hands out this keeper, and every Sm call made with this object uses it.
	/// </summary>
	[SerializeField, Me(true)] private SmKeeperObj mSm;

	[SerializeField] private CollectionPanel mCollectionPanel;
	[SerializeField] private PausePanel mPausePanel;
	[SerializeField] private GameUiPanel mGameUi;
	/// <summary>
	/// If set, StartLevel enters ExeStaffRoll instead of ExePlayable.
	/// </summary>
	[FormerlySerializedAs("mStaffRoll")]
	public StaffRollOld mStaffRollOld;
	[SerializeField] private LitDemoUiPanel mDemoUi;

	[SerializeField] private MainCamera mMainCamera;
	[SerializeField, Child("InterphoneCounter", false)] private InterphoneCounter mInterphoneCounter;
	
	[SerializeField, Child("StateTutorialCollection", true)] private SceneStateTutorialCollection mStateTutorialCollection;

	/// <summary>
	/// Found by the "Player" tag in Awake. Other methods use Player.Instance instead.
	/// </summary>
	private Player mPlayer;
	/// <summary>
	/// Optional. Every use is guarded by a null check.
	/// </summary>
	public HouseQte mHouseQte;

	/// <summary>
	/// The area whose GameObject is active. Awake sets it, and PostChangeArea,
	/// ChangeStageAreaAsDemo and ShowStageAreaAsDemo replace it.
	/// </summary>
	private StageArea mCurrentStageArea;
	public StageArea CurrentStageArea => mCurrentStageArea;

	public Monologue Monologue => mMonologue;

	/// <summary>
	/// Compared with the shown area in ShowStageAreaAsDemo to decide whether the player object
	/// stays visible.
	/// </summary>
	private StageArea mPlayerStageArea;
	private GameSceneInitInfo mInitInfo;
	/// <summary>
	/// One-shot switch. DisablePlayAreaBgmOnDemoEnd clears it, and the next accepted EndDemo skips
	/// the area BGM and sets it back to true.
	/// </summary>
	private bool mIsPlayAreaBgmOnDemoEnd = true;

	/// <summary>
	/// Fills the serialized references by name lookups under Main and UiRootGame, then collects the
	/// areas. It always returns true.
	/// </summary>
	public override bool InitCache()
	{
		base.InitCache();

		{
			mMainObj = GameObject.Find("Main").transform;
			mUiRootGame = KuuComp.Get<Canvas>(this, GameObject.Find("UiRootGame").transform);
			mTalkCtrl = KuuComp.Get<TalkCtrl>(this, this);
			mMonologue = KuuComp.Get<Monologue>(this, mUiRootGame.transform.Find("Monologue"));
			mStageMargin = KuuComp.Get<Transform>(this, mUiRootGame.transform.Find("StageMargin"));
			mFadeEffect = KuuComp.Get<FadeEffect>(this, mUiRootGame.transform.Find("WipeFade"));
			mCollectionPanel = KuuComp.GetChild<CollectionPanel>(mUiRootGame, "CollectionPanel");
			mPausePanel = KuuComp.GetChild<PausePanel>(mUiRootGame, "PausePanel");
			mGameUi = KuuComp.GetChild<GameUiPanel>(mUiRootGame, "GameUiPanel");
			mDemoUi = KuuComp.GetChild<LitDemoUiPanel>(mUiRootGame, "DemoUiPanel");
			mMainCamera = KuuComp.FindObjectOfTypeSafe<MainCamera>(this);
		}

		{
			// Iterating a Transform visits only its direct children, so a StageArea nested deeper
			// under Main is not collected.
			var areas = new List<StageArea>();
			foreach (Transform trans in mMainObj)
			{
				var area = trans.GetComponent<StageArea>();
				if (area != null)
				{
					areas.Add(area);
				}
			}
			mStageAreaArray = areas.ToArray();
		}
		return true;
	}
	/// <summary>
	/// Order matters here. The player is initialized before the camera and InitReset receive it,
	/// progress is reset only after the level entry is recorded, and every area gets Init before
	/// ActivateArea switches all but one off.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		var inst = Global.gi();
		mPlayer = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
		mPlayer.Init();
		mDemoManager.Init();
		var init_info = Global.gi().TryGetSceneInitInfo<GameSceneInitInfo>();
		mInitInfo = init_info;
		// Only product levels record the level entry, sync the highest cleared level into stats
		// and try to unlock the next chapter.
		if (Global.IsProductLevel(Global.gi().GetLevelName()))
		{
			PlaySaveData.gi().EnterLevel(Global.gi().GetCurrentLevelIdx());
			StatsSaveData.gi().TrySyncClearLevelMax(PlaySaveData.gi().GetClearLevelIdxMax());

			GlobalReference.gi().TryUnlockNextChapter();
		}
		if (init_info.IsResetProgress)
		{
			PlaySaveData.gi().ResetAllProgresses();
		}

		foreach (var area in mStageAreaArray)
		{
			area.Init();
		}
		if(mHouseQte != null)
		{
			mHouseQte.Init();
		}
		if (mStaffRollOld != null)
		{
			mStaffRollOld.Init();
		}
		mMainCamera.Init(mPlayer);

		// Sets scene-wide shader values read by any material that uses these property names.
		Shader.SetGlobalVector("_ShiftedLightPosition", new Vector4(0f, 10000f, 0f));
		Shader.SetGlobalFloat("_ClipDepth", 1f);
		Shader.SetGlobalFloat("_ClipDepthBack", 0f);

		// 全部非アクティブにしてから、開始エリアをアクティブにして、カメラのフォーカスを当てたりする
		ActivateArea(FindArea(init_info.Coordinate.mAreaName));
		// FindActiveArea reads activeInHierarchy, so it finds only the area ActivateArea left on.
		// If the init coordinate's area name matched nothing, every area is off and this returns
		// null.
		mCurrentStageArea = FindActiveArea();
		mPlayerStageArea = mCurrentStageArea;

		mCollectionPanel.gameObject.SetActive(true);
		mCollectionPanel.Init();
		mDemoUi.gameObject.SetActive(true);

		// The player starts on the current area's default layer at the init coordinate.
		mPlayer.InitReset(mCurrentStageArea.GetDefaultLayer(), init_info.Coordinate);
	}

	/// <summary>
	/// Compares against the object name and returns the first match. With no match it logs an error
	/// and returns null.
	/// </summary>
	private StageArea FindArea(string area_name)
	{
		foreach (var area in mStageAreaArray)
		{
			if (area.name == area_name)
			{
				return area;
			}
		}
		Debug.LogErrorFormat(this, "エリア[" + area_name + "]が見つかりません");
		return null;
	}

	/// <summary>
	/// Each area is enabled exactly when it is start_area, so a null argument disables them all.
	/// </summary>
	private void ActivateArea(StageArea start_area)
	{
		foreach (var area in mStageAreaArray)
		{
			area.gameObject.SetActive(area == start_area);
		}
	}
	private StageArea FindActiveArea()
	{
		foreach (var area in mStageAreaArray)
		{
			if (area.gameObject.activeInHierarchy)
			{
				return area;
			}
		}
		Debug.LogError("unreachable");
		return null;
	}

	/// <summary>
	/// StartLevel is fired without being awaited, so Start returns before any entry demo finishes.
	/// </summary>
	private void Start()
	{
		StartLevel().Forget();
	}

	/// <summary>
	/// Sets the opening state. With an entry demo it enters ExeDemo, awaits the demo, saves the
	/// coordinate and returns without choosing a further state. Otherwise the staff roll wins.
	/// Failing that, it enters ExePlayable and saves, but only if the state is not already ExeDemo,
	/// which StartDemo sets.
	/// </summary>
	private async UniTask StartLevel()
	{
		GlobalReference.gi().TryUnlockScenarioAchievement();
		mCurrentStageArea.OnEnterArea();
		mCurrentStageArea.OnStartShowArea(true);
		if (mStageInfo != null && mStageInfo.IsFirstArea(mCurrentStageArea.name) && mInitInfo.IsPlayEntryDemo)
		{
			// Collection is turned off before the demo starts, which also makes
			// JudgeStartTutorialCollection eligible later.
			if (mStageInfo.mIsDisableCollectionOnEntry)
			{
				PlaySaveData.gi().DisableCollection();
			}

			if (mStageFirstDemo != null)
			{
				// The state becomes ExeDemo before the await, so Update runs only the empty
				// ExeDemo while the demo plays.
				Sm.Set(this, ExeDemo);

				await mStageFirstDemo.StartDemo(NovelViewType.Balloon);

				PlaySaveData.gi().SaveCurrentCoordinate();
				Global.gi().NeedSave();
				return;
			}
		}
		if (mStaffRollOld != null)
		{
			Sm.Set(this, ExeStaffRoll);
		}
		else if (!Sm.IsState(this, ExeDemo))
		{
			Sm.Set(this, ExePlayable);
			PlaySaveData.gi().SaveCurrentCoordinate();
			Global.gi().NeedSave();
		}
	}

	private bool mIsJustAnyKeyDown = false;
	/// <summary>
	/// Sm.Update runs the current Exe* method once per frame.
	/// </summary>
	private void Update()
	{
		mIsJustAnyKeyDown = Input.anyKeyDown;
		Sm.Update(this);
	}

	/// <summary>
	/// Each step adds frame time to the play-time stat. The house QTE can switch the state, so the
	/// method stops if it did. The tutorial check comes before input, and pending saves are flushed
	/// only in this state. Collection is tested before Pause, so pressing both in one frame opens
	/// the collection.
	/// </summary>
	private void ExePlayable()
	{
		StatsSaveData.gi().mGameTime += KuuTime.Dt;
		if(mHouseQte != null)
		{
			mHouseQte.MyUpdate();
			if (!Sm.IsState(this, ExePlayable)) return;
		}
		if(JudgeStartTutorialCollection()) return;
		Global.gi().SaveIfNeed();
		if (MyInput.gi().GetButtonDown("Collection") &&
			PlaySaveData.gi().IsEnableCollection() &&
			!Player.Instance.IsSkinGhost())
		{
			Sm.Set(this, ExeViewCollection);
			Player.Instance.StartDemoOrPause().Forget();
		}
		else if (MyInput.gi().GetButtonDown("Pause"))
		{
			Sm.Set(this, ExePause);
			Player.Instance.StartDemoOrPause().Forget();
		}
	}

	/// <summary>
	/// Fires only while collection is still disabled. Its path ends in StartViewCollection, which
	/// enables collection, so the tutorial cannot start again.
	/// </summary>
	private bool JudgeStartTutorialCollection()
	{
		if(!PlaySaveData.gi().IsEnableCollection() &&
			mStateTutorialCollection.JudgeStartState())
		{
			Sm.Set(this, ExeTutorialCollection);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Closes the cinema band on entry, reopens it when the tutorial ends, and moves straight to
	/// the collection view.
	/// </summary>
	private void ExeTutorialCollection()
	{
		if(Sm.IsFirstStep(this))
		{
			mDemoUi.CloseCinemaband().Forget();
		}

		mStateTutorialCollection.MyUpdate();
		if(mStateTutorialCollection.IsEnd())
		{
			mDemoUi.OpenCinemaband().Forget();
			Sm.Set(this, ExeViewCollection);
		}
	}

	/// <summary>
	/// Opens the panel on the first step. Later steps return to ExePlayable once the panel is
	/// neither visible nor easing.
	/// </summary>
	private void ExeViewCollection()
	{
		if (Sm.IsFirstStep(this))
		{
			StartViewCollection().Forget();
		}
		// 完全に閉じるのを待つ(OnHideManagementEndを呼び出す)
		if (!mCollectionPanel.IsVisible() && !mCollectionPanel.kuiPanelManager.IsEasing())
		{
			mStateTutorialCollection.TryEndBind();
			Sm.Set(this, ExePlayable);
		}
	}
	
	/// <summary>
	/// The first step plays the submit sound and shows the panel. Later steps wait until IsYield is
	/// false, then act on the end type: Continue or an unknown type goes back to play, while Title
	/// and QuitGame replace the state with a task.
	/// </summary>
	private void ExePause()
	{
		if (Sm.IsFirstStep(this))
		{
			AudioManager.gi().PlaySubmitSe();
			mPausePanel.Show();
		}
		else if(!mPausePanel.IsYield())
		{
			var end_type = mPausePanel.GetEndType();
			if(end_type == PausePanel.eEndType.Continue)
			{
				Sm.Set(this, ExePlayable);
				return;
			}
			if(end_type == PausePanel.eEndType.Title)
			{
				Sm.SetTask(this, TaskGoToTitle());
			}
			else if (end_type == PausePanel.eEndType.QuitGame)
			{
				Sm.SetTask(this, TaskQuitGame());
			}
			else
			{
				Debug.LogWarningFormat(this, $"ポーズが未知の終了タイプ[{end_type}]で終わりました");
				Sm.Set(this, ExePlayable);
			}
		}
	}

	/// <summary>
	/// The title scene's activation waits for the BGM fade task.
	/// </summary>
	private async UniTask TaskGoToTitle()
	{
		mCurrentStageArea.OnExitArea();
		var bgm_fade_task = AudioManager.gi().FadeoutBgm();

		var op = new MyLoadLevelOption
		{
			mSceneActivateWaitTask = bgm_fade_task,
		};
		await Global.gi().MyLoadLevelTs("TitleMenu", op);
	}


	/// <summary>
	/// Exits the area, requests quit and returns an already-completed task.
	/// </summary>
	private UniTask TaskQuitGame()
	{
		mCurrentStageArea.OnExitArea();

		GlobalBase.QuitApplication();
		return UniTask.CompletedTask;
	}

	/// <summary>
	/// Deliberately does nothing. While in this state the demo code drives the scene, and EndDemo
	/// returns it to ExePlayable.
	/// </summary>
	private void ExeDemo()
	{
	}

	public int GetCurrentLevelIdx()
	{
		return Global.GetProductLevelIdx(Global.gi().GetLevelName());
	}

	/// <summary>
	/// Records the clear, syncs the stats maximum and tries the chapter unlock before any loading
	/// starts.
	/// </summary>
	public async UniTask ClearLevel()
	{
		mMonologue.gameObject.SetActive(false);
		mCurrentStageArea.OnExitArea();

		PlaySaveData.gi().ClearLevel(GetCurrentLevelIdx());
		StatsSaveData.gi().TrySyncClearLevelMax(PlaySaveData.gi().GetClearLevelIdxMax());
		GlobalReference.gi().TryUnlockNextChapter();
		
		await LoadNextLevel();
	}

	/// <summary>
	/// Waits for both the BGM fade and a 5-second wipe, then loads the next product level. For
	/// example, with 5 product levels and current index 4, next is 5, which is at least 5, so
	/// EndCreditGood loads instead. Any other next level starts fresh at its first coordinate with
	/// progress reset and its entry demo on. Neither load is awaited.
	/// </summary>
	private async UniTask LoadNextLevel()
	{
		// BGMフェードアウト開始
		var bgm_fade_task = AudioManager.gi().FadeoutBgm();
		// 画面消し
		var wipe_task = mFadeEffect.Show(5.0f);

		await Task.WaitAll(bgm_fade_task, wipe_task);

		int current_level = GetCurrentLevelIdx();

		int next_level = current_level + 1;
		if (next_level >= Cons.cProductLevels.Length)
		{
			var op = new MyLoadLevelOption
			{
				mWipeInTime = 0.1f,
				mWipeKeepTime = 2f,
				mSceneActivateWaitTask = bgm_fade_task,
			};
			Global.gi().MyLoadLevelTs("EndCreditGood", op).Forget();
		}
		else
		{
			var next_scene_info = GlobalReference.gi().GetStageInfo(next_level);
			var op = new MyLoadLevelOption
			{
				mSceneInitInfo = GameSceneInitInfo.MakeForEntryAtFirst(next_scene_info),
				mWipeInTime = 0.1f,
				mWipeKeepTime = 2f,
				mSceneActivateWaitTask = bgm_fade_task,
			};
			Global.gi().MyLoadLevelTs(Cons.cProductLevels[next_level], op).Forget();
		}
	}

	/// <summary>
	/// Unlike ClearLevel, this records nothing in save data. It loads EndCreditSleep with a
	/// 5-second wipe-in, and scene activation waits on the BGM fade.
	/// </summary>
	public async UniTask DeadLevel()
	{
		mMonologue.gameObject.SetActive(false);
		mCurrentStageArea.OnExitArea();

		var bgm_fade_task = AudioManager.gi().FadeoutBgm(-1f);

		var op = new MyLoadLevelOption()
		{
			mWipeInTime = 5f,
			mWipeKeepTime = 2f,
			mSceneActivateWaitTask = bgm_fade_task,
		};
		Global.gi().MyLoadLevel("EndCreditSleep", op);
	}

	/// <summary>
	/// True while the Sm's task is the one stored by the latest ChangeStageArea.
	/// </summary>
	public bool IsAreaChanging()
	{
		return Sm.IsTask(this, mAreaChangeTask);
	}

	private UniTask mAreaChangeTask;
	/// <summary>
	/// Ignored unless the state is ExePlayable. The change then runs as the Sm task.
	/// </summary>
	public void ChangeStageArea(IAreaInObj area_in_obj, AreaChangeAnim anim, bool is_player_stop = true)
	{
		if (!IsPlayable()) return;
		mAreaChangeTask = ChangeStageArea_Ts(area_in_obj, anim, is_player_stop);
		Sm.SetTask(this, mAreaChangeTask);
	}

	/// <summary>
	/// A non-None anim picks the player's one-shot action: Turn gives turn, TurnFront gives
	/// turnfront, and any other gives action. The area switch waits for that animation.
	/// </summary>
	private async UniTask ChangeStageArea_Ts(IAreaInObj area_in_obj, AreaChangeAnim anim, bool is_player_stop)
	{
		mPlayer.PlayAreaChangeStepSe().Forget();
		var area_in_info = area_in_obj.GetAreaInInfo();

		if (anim == AreaChangeAnim.None)
		{
			mPlayer.StartBind(is_player_stop);
		}
		else
		{
			await mPlayer.StartBindWithOnetimeAnim(anim == AreaChangeAnim.Turn ? PlayerAction.turn :
				anim == AreaChangeAnim.TurnFront ? PlayerAction.turnfront : PlayerAction.action);
		}
		await PostChangeArea(area_in_obj);
	}

	/// <summary>
	/// A negative fade_in_time or black_out_time means 0.25 seconds. The talk ending, screen cover
	/// and BGM fade run in parallel. The area swap happens only while the screen is covered and
	/// held dark. The state returns to ExePlayable unless a demo began, and only after that can the
	/// new area's entry demo start.
	/// </summary>
	public async UniTask PostChangeArea(IAreaInObj area_in_obj, float fade_in_time = -1f, float black_out_time = -1f)
	{
		var area_in_info = area_in_obj.GetAreaInInfo();

		// 会話終了
		var talk_end_task = mTalkCtrl.TryEndNoDemoTalk();

		// フェードイン開始
		var fadein_task = fade_in_time < 0f ? mFadeEffect.Show(0.25f) : mFadeEffect.Show(fade_in_time);
		// BGMフェードアウト開始
		var bgm_fade_task = AudioManager.gi().FadeoutBgmIfNeed(area_in_info.mStageArea.mAreaBgm);

		await Task.WaitAll(talk_end_task, fadein_task, bgm_fade_task);

		// カーテン消し中に切り替える
		mPlayer.OnExitStageArea();
		var target_layer = area_in_info.mStageLayer;
		mMonologue.Hide();

		ActionGuideCtrl.gi().HideGuide();
		await KuuTime.Wait(black_out_time < 0f ? 0.25f : black_out_time);

		mCurrentStageArea.OnExitArea();

		// エリア切り替え
		mCurrentStageArea.gameObject.SetActive(false);
		area_in_info.mStageArea.gameObject.SetActive(true);

		mCurrentStageArea = area_in_info.mStageArea;
		mPlayerStageArea = mCurrentStageArea;
		mCurrentStageArea.OnEnterArea();
		mCurrentStageArea.OnStartShowArea();

		// プレイヤーの位置反映
		mPlayer.WarpPosition(target_layer, area_in_info.mPosition.x);
		// A player grabbing something keeps its facing.
		if (!mPlayer.IsGrabAny())
		{
			mPlayer.LookToDir(area_in_info.mIsRight);
		}
		// カメラ位置調整
		PoserCamera poser_camera = SingletonBehaviourInScene<MainCamera>.gi().poser;
		// Following the player and skipping the lerp puts the camera on the player at once, so it
		// does not pan across the area.
		poser_camera.StartFollow2d(mPlayer);
		poser_camera.SkipLerp();

		area_in_obj.OnAreaInCompolete();
		
		mPlayer.PrewarmForAreaBegin();

		await mFadeEffect.Hide(0.25f);
		mPlayer.EndBind();

		if (!Sm.IsState(this, ExeDemo))
		{
			Sm.Set(this, ExePlayable);
		}

		await mCurrentStageArea.TryStartEntryDemo();
	}

	/// <summary>
	/// Swaps area, player position and facing with no screen cover, talk ending or state change.
	/// The calling demo handles those. When is_change_bgm is false, the BGM is left alone and
	/// OnStartShowArea receives false.
	/// </summary>
	public async UniTask ChangeStageAreaAsDemo(AreaInInfo area_in_info, bool is_change_bgm)
	{
		if (is_change_bgm)
		{
			await AudioManager.gi().FadeoutBgmIfNeed(area_in_info.mStageArea.mAreaBgm);
		}
		var target_layer = area_in_info.mStageLayer;
		mCurrentStageArea.OnExitArea();

		// エリア切り替え
		mCurrentStageArea.gameObject.SetActive(false);
		area_in_info.mStageArea.gameObject.SetActive(true);

		mCurrentStageArea = area_in_info.mStageArea;
		mPlayerStageArea = mCurrentStageArea;
		mCurrentStageArea.OnEnterArea();
		mCurrentStageArea.OnStartShowArea(is_change_bgm);
		mPlayer.WarpPosition(target_layer, area_in_info.mPosition.x);
		mPlayer.LookToDir(area_in_info.mIsRight);

		SingletonBehaviourInScene<MainCamera>.gi().poser.SkipLerp();
	}

	/// <summary>
	/// Shows another area to the camera without moving the player. Only mCurrentStageArea changes,
	/// and OnExitArea and OnEnterArea are not called. The player object is hidden unless the shown
	/// area is the one the player is in.
	/// </summary>
	public async UniTask ShowStageAreaAsDemo(StageArea area, Vector3 camera_focus_pos)
	{
		// フェードイン開始
		var fadein_task = mFadeEffect.Show(0.25f);
		// BGMフェードアウト開始
		var bgm_fade_task = AudioManager.gi().FadeoutBgmIfNeed(area.mAreaBgm);

		await Task.WaitAll(fadein_task, bgm_fade_task);

		if (mPlayerStageArea == area)
		{
			Player.Instance.gameObject.SetActive(true);
		}
		else
		{
			Player.Instance.gameObject.SetActive(false);
		}

		// エリア切り替え
		mCurrentStageArea.gameObject.SetActive(false);
		area.gameObject.SetActive(true);

		mCurrentStageArea = area;
		mCurrentStageArea.OnStartShowArea();
		PoserCamera poser_camera = SingletonBehaviourInScene<MainCamera>.gi().poser;
		poser_camera.StartLookAt(camera_focus_pos);
		poser_camera.SkipLerp();

		await KuuTime.Wait(0.25f);

		await mFadeEffect.Hide(0.25f);
	}

	public void ChangeMargin(bool show)
	{
		mStageMargin.gameObject.SetActive(show);
	}

	/// <summary>
	/// Does nothing unless DemoManager accepts the host. ExeDemo is set first so ExePlayable stops
	/// reading input. Then the UI is hidden, any playing novel is cancelled, the band optionally
	/// closes, and the player enters demo mode.
	/// </summary>
	public async UniTask StartDemo(IUseStartDemo host, bool use_cinemaband = true)
	{
		if (mDemoManager.StartDemo(host))
		{
			Sm.Set(this, ExeDemo);

			mMonologue.Hide();
			mGameUi.ActionTips.TryHideActionTips();
			
			await mTalkCtrl.CancelPlayingNovel();

			if(use_cinemaband)
			{
				await mDemoUi.CloseCinemaband();
			}

			await mPlayer.StartDemoOrPause();
		}
	}

	/// <summary>
	/// Acts only if DemoManager accepts the host. The BGM flag is reset inside this branch, so a
	/// rejected call keeps the one-shot suppression pending.
	/// </summary>
	public async UniTask EndDemo(IUseStartDemo host)
	{
		if (mDemoManager.EndDemo(host))
		{
			await mDemoUi.OpenCinemaband();

			if (mIsPlayAreaBgmOnDemoEnd)
			{
				PlayCurrentAreaBgm();
			}
			mIsPlayAreaBgmOnDemoEnd = true;

			Sm.Set(this, ExePlayable);
		}
	}

	/// <summary>
	/// This and the talk members below forward their arguments to mTalkCtrl and return its result.
	/// </summary>
	public bool IsTalkPlaying()
	{
		return mTalkCtrl.IsTalkPlaying();
	}

	public UniTask InitTalkHostAndNovel(ITalkHost host, NovelEngine playing_novel_engine, int view_index, string process_id)
	{
		return mTalkCtrl.InitTalkHostAndNovel(host, playing_novel_engine, view_index, process_id);
	}
	public void SetTalkBalloonPos(float row, float offset_x, float tip_pos, string process_id)
	{
		mTalkCtrl.SetTalkBalloonPos(row, offset_x, tip_pos, process_id);
	}

	public void SetTalkBalloonPos(float row, float offset_x, float tip_pos, int view_id)
	{
		mTalkCtrl.SetTalkBalloonPos(row, offset_x, tip_pos, view_id);
	}

	public void SetTalkBalloonPosAll(float row, float offset_x, float tip_pos)
	{
		mTalkCtrl.SetTalkBalloonPosAll(row, offset_x, tip_pos);
	}

	public UniTask ChangeTalkHost(ITalkHost host, int view_index, string process_id)
	{
		return mTalkCtrl.ChangeTalkHost(host, view_index, process_id);
	}

	public bool IsTalkHost(ITalkHost host, string process_id)
	{
		return mTalkCtrl.IsTalkHost(host, process_id);
	}

	public NovelEngine TryStartTalk(ITalkHost host, TextAsset novel_script)
	{
		return mTalkCtrl.TryStartTalk(host, novel_script);
	}

	/// <summary>
	/// True in ExePlayable or ExeTutorialCollection.
	/// </summary>
	public bool IsPlayableOrTutorial()
	{
		return Sm.IsStateAny(this, ExePlayable, ExeTutorialCollection);
	}
	public bool IsPlayable()
	{
		return Sm.IsState(this, ExePlayable);
	}

	public void OnNovelSubProcessKilled(string process_id)
	{
		mTalkCtrl.OnSubProcessKilled(process_id);
	}

	public SmKeeper GetSmKeeper()
	{
		return mSm.Get;
	}

	#region CollectionHandling

	/// <summary>
	/// The first time the collection opens, it is switched to its tutorial layout and collection
	/// becomes enabled for good.
	/// </summary>
	private async UniTask StartViewCollection()
	{
		AudioManager.gi().Play2dSe("switchKettle");
		if (!PlaySaveData.gi().IsEnableCollection())
		{
			mCollectionPanel.SetupTutorial();
			PlaySaveData.gi().EnableCollection();
		}

		await mCollectionPanel.ShowTs();
	}
	
	/// <summary>
	/// Returns true only on the first find of an id, so repeated ids return false. The find is
	/// recorded and saved even when the on-screen notice is skipped because collection is disabled
	/// or the player has the ghost skin.
	/// </summary>
	public bool TryCollectObj(ICollectObj collect_obj)
	{
		string find_id = collect_obj.GetCollectObjId();
		if (!collect_obj.IsValidCollect()) return false;

		if (!StatsSaveData.gi().IsFindCollectObj(find_id))
		{
			StatsSaveData.gi().FindCollectObj(find_id);
			GlobalReference.gi().TryUnlockCollectAchievement();
			Global.gi().NeedSave();
			mCollectionPanel.OnFindOrCompleteAny(find_id);
			if (PlaySaveData.gi().IsEnableCollection() &&
				!Player.Instance.IsSkinGhost())
			{
				mGameUi.NoticeCollect();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Negative progress is rejected. Otherwise the result is whatever
	/// PlaySaveData.TryProgressGhost reports, and only success updates the panel, the notice and
	/// the save.
	/// </summary>
	public bool TryProgressGhost(string collect_ghost_id, int progress)
	{
		if (progress < 0)
		{
			return false;
		}
		if (PlaySaveData.gi().TryProgressGhost(collect_ghost_id, progress))
		{
			mCollectionPanel.OnFindOrCompleteAny(collect_ghost_id);
			if (PlaySaveData.gi().IsEnableCollection() &&
				!Player.Instance.IsSkinGhost())
			{
				mGameUi.NoticeCollect();
			}

			Global.gi().NeedSave();
			return true;
		}
		return false;
	}
	#endregion

	private void PlayCurrentAreaBgm()
	{
		CurrentStageArea.PlayAreaBgm();
	}

	/// <summary>
	/// Same search as FindArea, but public and with a different log message.
	/// </summary>
	public StageArea FindStageArea(string area_name)
	{
		foreach (var area in mStageAreaArray)
		{
			if (area.gameObject.name == area_name)
			{
				return area;
			}
		}

		Debug.LogErrorFormat("StageArea [{0}] not found.", area_name);
		return null;
	}

	/// <summary>
	/// Keeps only x and takes y and z from the area's default layer. For example, pos (3, 9, 9)
	/// becomes (3, layer Y, layer playerZ).
	/// </summary>
	public Vector3 GetAreaCharaPosition(StageArea area, Vector3 pos)
	{
		return  new Vector3(pos.x,area.GetDefaultLayer().Y, area.GetDefaultLayer().playerZ);
	}

	public bool IsInCurrentStageArea(Transform trans)
	{
		return CurrentStageArea.IsInThisArea(trans);
	}

	public GameUiPanel GetGameUiPanel()
	{
		return mGameUi;
	}

	/// <summary>
	/// Set and cleared only by the two methods below.
	/// </summary>
	private bool mIsTemporaryAllDark;
	public bool IsTemporaryAllDark()
	{
		return mIsTemporaryAllDark;
	}

	public void EnableTemporaryAllDark()
	{
		mIsTemporaryAllDark = true;
	}

	public void DisableTemporaryAllDark()
	{
		mIsTemporaryAllDark = false;
	}

	public Object GetContext()
	{
		return this;
	}

	/// <summary>
	/// The enum overloads convert through KuuEnum.ToString, so they share the string keys used in
	/// save data.
	/// </summary>
	public bool IsDoneProgressEnum(StageProgress progress_enum)
	{
		return IsDoneProgress(KuuEnum.ToString(progress_enum));
	}

	public bool IsDoneProgress(string progress_name)
	{
		return PlaySaveData.gi().IsDoneProgress(progress_name);
	}

	public void ClearProgressEnum(StageProgress progress_enum)
	{
		ClearProgress(KuuEnum.ToString(progress_enum));
	}

	//クリアプロセスを走らせないクリア
	public void ClearProgressWithPreviousForInit(string progress_name)
	{
		// Clears every gathered progress straight in save data, without saving the coordinate,
		// unlocking chapters or calling NeedSave.
		var previouses = mStageInfo.GatherPreviousProgresses(progress_name);
		foreach(var previous in previouses)
		{
			PlaySaveData.gi().ClearProgress(previous);
		}
	}

	/// <summary>
	/// When the flag changes, the coordinate is saved, the chapter unlock is tried and a save is
	/// requested. Otherwise a warning is logged. In both cases every earlier progress except this
	/// one that is still undone is then cleared with a warning, keeping prerequisites consistent.
	/// </summary>
	public void ClearProgress(string progress_name)
	{
		if (PlaySaveData.gi().ClearProgress(progress_name))
		{
			PlaySaveData.gi().SaveCurrentCoordinate();
			GlobalReference.gi().TryUnlockNextChapter();
			Global.gi().NeedSave();
		}
		else
		{
			Debug.LogWarningFormat("Progress[" + progress_name + "]をクリアしたがフラグが変化しなかった");
		}
		var previouses = mStageInfo.GatherPreviousProgresses(progress_name);
		foreach (var previous in previouses)
		{
			if(previous == progress_name)
			{
				continue;
			}
			//前チェック：クリアプロセスを走らせないクリアが前に入っていないかを確認する、入っているんだったら一応クリアする
			if(!PlaySaveData.gi().IsDoneProgress(previous))
			{
				Debug.LogWarningFormat(this, "[" + progress_name + "]の前にクリア済みのはずの進行度[" +previous+ "]が未クリアだったのでクリアさせました");
				PlaySaveData.gi().ClearProgress(previous);
				GlobalReference.gi().TryUnlockNextChapter();
			}
		}

	}

	/// <summary>
	/// Stops any looping 2D sound effects when this scene object is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		AudioManager.gi().StopAll2dSeLoop();
	}
	
	public bool IsReadyToStartHouseQte()
	{
		return mHouseQte != null && mHouseQte.IsReadyToStart();
	}

	/// <summary>
	/// Starts the staff roll on the first step and updates it every frame. This method sets no next
	/// state.
	/// </summary>
	private void ExeStaffRoll()
	{
		if(Sm.IsFirstStep(this))
		{
			mStaffRollOld.StartStaffRoll();
		}
		mStaffRollOld.MyUpdate();
	}

	public void DisablePlayAreaBgmOnDemoEnd()
	{
		mIsPlayAreaBgmOnDemoEnd = false;
	}

	public InterphoneCounter GetInterphoneCounter()
	{
		return mInterphoneCounter;
	}

	public async UniTask CloseCinemaBand()
	{
		await mDemoUi.CloseCinemaband();
	}
}

/// <summary>
/// Carries how a level was entered: whether to reset progress, whether to play the entry demo, and
/// the start coordinate.
/// </summary>
public class GameSceneInitInfo : ISceneInitInfo
{
	public GameSceneInitInfo(bool is_reset_progress, bool is_play_entry_demo, Coordinate coordinate,
		string start_progress, string start_progress2)
	{
		var init_progresses = new List<string>();
		if (!string.IsNullOrEmpty(start_progress) && start_progress != KuuEnum.ToString(StageProgress.Non))
		{
			init_progresses.Add(start_progress);
		}
		if (!string.IsNullOrEmpty(start_progress2) && start_progress2 != KuuEnum.ToString(StageProgress.Non))
		{
			init_progresses.Add(start_progress2);
		}
		IsResetProgress = is_reset_progress;
		IsPlayEntryDemo = is_play_entry_demo;
		Coordinate = coordinate;
	}

	/// <summary>
	/// Used by LoadNextLevel. It resets progress and plays the entry demo at the stage's first
	/// coordinate.
	/// </summary>
	public static GameSceneInitInfo MakeForEntryAtFirst(StageInfo stage_info)
	{
		return new GameSceneInitInfo(true, true, stage_info.mFirstCoordinate.mCoordinate, "", "");
	}

	/// <summary>
	/// Keeps progress and plays the entry demo from the saved restart coordinate.
	/// </summary>
	public static GameSceneInitInfo MakeForEntryAtChapter()
	{
		Coordinate coordinate = PlaySaveData.gi().GetRestartCoordinate();
		return new GameSceneInitInfo(false, true, coordinate, "", "");
	}
	/// <summary>
	/// Keeps progress and skips the entry demo, starting from the saved restart coordinate.
	/// </summary>
	public static GameSceneInitInfo MakeForEntryRestart()
	{
		Coordinate coordinate = PlaySaveData.gi().GetRestartCoordinate();
		return new GameSceneInitInfo(false, false, coordinate, "", "");
	}

	/// <summary>
	/// Set only by the constructor.
	/// </summary>
	public bool IsResetProgress { get; private set; }
	public bool IsPlayEntryDemo { get; private set; }
	public Coordinate Coordinate { get; private set; }

}
