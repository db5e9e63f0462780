/*
 * Drives a collection screen that lists collectible objects and ghosts for each stage the player
 * has entered, shows a name and description for the focused item, recolours icons and scrolls the
 * view to the focus. Init fills the button lists from the stage containers; it must run before any
 * refresh method, since those index mSelectAnyItems with mSelectIdx. Hover, cursor moves and
 * OnFindOrCompleteAny all change mSelectIdx, then redraw the caption, icon colours and scroll
 * position from save data. The caption text comes from localized "MainMessage" labels whose keys
 * are built from the item's level name and id. Update closes the panel on input, and a tutorial
 * run blocks that input.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;


public class CollectionPanel : KuiPanelControl
{
	/// <summary>
	/// Builds a base label key, for example level "L1" and id "Cup" give "ObjectViewName/L1/Cup".
	/// Ghost keys later get a "_&lt;progress&gt;" suffix, and object keys are looked up as they
	/// are.
	/// </summary>
	public static string CalcCollectObjViewNameKey(string level_name, string object_id)
	{
		return "ObjectViewName/" + level_name + "/" + object_id;
	}
	public static string CalcCollectObjDescriptionKey(string level_name, string object_id)
	{
		return "ObjectDescription/" + level_name + "/" + object_id;
	}
	public static string CalcCollectGhostViewNameKey(string level_name, string ghost_id)
	{
		return "GhostViewName/" + level_name + "/" + ghost_id;
	}
	public static string CalcCollectGhostDescriptionKey(string level_name, string ghost_id)
	{
		return "GhostDescription/" + level_name + "/" + ghost_id;
	}

	/// <summary>
	/// Pairs each ghost button with its info and id; IsGhostButton tests membership here, so it
	/// decides whether a button is treated as a ghost.
	/// </summary>
	List<SelectGhost> mSelectGhosts = new List<SelectGhost>();
	/// <summary>
	/// Every registered button: objects from all open stages first, then ghosts, in Init order.
	/// mSelectIdx indexes this list.
	/// </summary>
	List<OnPressCaller> mSelectAnyItems = new List<OnPressCaller>();
	/// <summary>
	/// Ghost buttons only, the list the cursor moves through on the ghost row.
	/// </summary>
	List<OnPressCaller> mSelectGhostButtons = new List<OnPressCaller>();
	/// <summary>
	/// Object buttons only, the list the cursor moves through on the object row.
	/// </summary>
	List<OnPressCaller> mSelectObjs = new List<OnPressCaller>();

	// サムネイル、説明、進行度を決める
	// ボタンを押すとサムネイルや説明を変えられる
	// 未発見のものは未発見のマークを出す

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Registers only the active children of containers whose stage index is within the entered
	/// range. Containers past that range are hidden and their children never become selectable.
	/// </summary>
	public void Init()
	{
		// いままでに開いたステージ番号
		int stage_open_idx_max = SaveData.gi().GetPlaySaveData().GetEnterLevelIdxMax() - 1;

		// For example, GetEnterLevelIdxMax() of 3 gives stage_open_idx_max 2, so containers 0, 1
		// and 2 are shown.
		for (int i = 0; i < mStageObjContainers.Length; ++i)
		{
			var container = mStageObjContainers[i];
			if (i <= stage_open_idx_max)
			{
				foreach (Transform child in container.transform)
				{
					if (!child.gameObject.activeSelf)
					{
						continue;
					}

					var button = KuuComp.Get<OnPressCaller>(this, child);

					mSelectAnyItems.Add(button);

					mSelectObjs.Add(button);
				}
				container.gameObject.SetActive(true);
			}
			else
			{
				container.gameObject.SetActive(false);
			}
		}

		for (int i = 0; i < mStageGhostContainers.Length; ++i)
		{
			var container = mStageGhostContainers[i];
			if (i <= stage_open_idx_max)
			{
				foreach (Transform child in container.transform)
				{
					if (!child.gameObject.activeSelf)
					{
						continue;
					}

					var button = KuuComp.Get<OnPressCaller>(this, child);

					mSelectAnyItems.Add(button);
					
					// The ghost id is the part of the object name after "Item_"; the same id is
					// used to find its info and save state.
					string button_id = KuuStr.GetSuffix( button.gameObject.name, "Item_" );
					CollectGhostInfo info = GlobalReference.gi().FindCollectGhostInfo(button_id);
					mSelectGhosts.Add(new SelectGhost()
					{
						mOnPressCaller = button, mCollectInfo = info, mGhostId = button_id
					});

					mSelectGhostButtons.Add(button);
				}
				container.gameObject.SetActive(true);
			}
			else
			{
				container.gameObject.SetActive(false);
			}
		}

		// Tab icons follow the same index rule as the containers, so tab i matches stage container
		// i.
		for (int i = 0; i < mTabIcons.Length; ++i)
		{
			var icon = mTabIcons[i].gameObject;
			icon.SetActive(i <= stage_open_idx_max ? true : false);
		}

		// Outside a product play level the lists are still built, but the cursor start and the
		// first caption, colour and scroll refresh are skipped.
		if (!Global.IsProductPlayLevel(Global.gi().GetLevelName()))
		{
			return;
		}

		// 初手はSelect[0]、ここにやっとく
		var initiate_button = mSelectAnyItems[0];
		kuiPanelManager.SetCursorStartButton(initiate_button);
		
		// 非同期で回せないし同じ引数遅れても無理だからここでやるしか無い
		RefleshCaption();
		// mSelectIdx is still 0 here, so all three refreshes describe the first registered item.
		RefleshIconColor();
		RefleshScrollNow();
	}

	/// <summary>
	/// Only sets the flag and prepares the tutorial; it starts in OnShow, once the panel is shown.
	/// </summary>
	public void SetupTutorial()
	{
		mTutorial.gameObject.SetActive(true);
		mTutorial.Setup();

		mIsStartTutorial = true;
	}

    public override void OnShow()
    {
        base.OnShow();

        if (mIsStartTutorial)
        {
	        // Started without awaiting, so OnShow returns at once while the tutorial runs.
	        StartAndWaitTutorial().Forget();
        }
    }

    /// <summary>
    /// Panel control stays disabled until the tutorial finishes. Clearing the flag afterwards stops
    /// the next OnShow from starting the tutorial again.
    /// </summary>
    async UniTask StartAndWaitTutorial()
    {
	    // 一旦、画面操作不能に
	    kuiPanelManager.DisableControl();

	    await mTutorial.StartTutorial();

	    mTutorial.gameObject.SetActive(false);
	    kuiPanelManager.EnableControl();

	    mIsStartTutorial = false;
    }

	/// <summary>
	/// Sends the focused item to the ghost or the object caption, depending on whether it is in
	/// mSelectGhosts.
	/// </summary>
	void RefleshCaption()
	{
		var button = mSelectAnyItems[mSelectIdx];
		if (IsGhostButton(button))
		{
			var ghost_id = KuuStr.GetSuffix(button.gameObject.name, "Item_");
			SetupCaptionGhost(ghost_id);
		}
		else
		{
			var collect_id = KuuStr.GetSuffix( button.gameObject.name, "Item_" );
			SetupCaptionObj(collect_id);
		}
	}

	bool IsGhostButton(OnPressCaller button)
	{
		return mSelectGhosts.Exists(x => x.mOnPressCaller == button);
	}

	/// <summary>
	/// The focused tab is found from the focused button's parent name: its index in
	/// Cons.cProductLevels minus 1. A parent at index 2 lights tab 1.
	/// </summary>
	void RefleshIconColor()
	{
		var focus_button = mSelectAnyItems[mSelectIdx];
		bool is_ghost_focus = IsGhostButton(focus_button);

		var current_level_name = focus_button.transform.parent.name;
		var current_level_idx = KuuArray.IndexOf(Cons.cProductLevels, current_level_name) - 1;
		for (int i = 0; i < mTabIcons.Length; i++)
		{
			mTabIcons[i].color = current_level_idx == i ? mTabColorFocus : mTabColorNormal;
		}

		// Ghost icons use the found colours (focused or not) once the ghost is found, otherwise
		// the hidden colour. The progress marker shows only while the save data reports progress
		// still to do.
		for (int i = 0; i < mSelectGhosts.Count; ++i)
		{
			var select_ghost = mSelectGhosts[i];
			var icon = select_ghost.mOnPressCaller;
			bool is_focus = focus_button == icon;

			string button_id = KuuStr.GetSuffix(icon.gameObject.name, "Item_");

			var image = KuuComp.GetChild<Image>(icon, "Icon");
			var progress_image = KuuComp.GetChild<Image>(icon, "ProgressIcon");
			Color mono_color = (PlaySaveData.gi().IsFindGhost(button_id) ? (is_focus ? mIconGhostFocusColor : mIconGhostUnFocusColor) : mIconGhostHiddenColor);
			image.color = mono_color;

			bool is_progress_to_do = PlaySaveData.gi().IsGhostProgressToDo(select_ghost.mCollectInfo);
			progress_image.gameObject.SetActive(is_progress_to_do);
			if (is_progress_to_do)
			{
				Color progress_color = is_focus ? mGhostProgressIconFocusColor : mGhostProgressIconUnFocusColor;
				progress_image.color = progress_color;
			}
		}

		// Object icons whose material is mGhostUiMaterial use the ghost-object palette, and the
		// rest use the normal palette. In both, a found item picks focus or unfocus, and an
		// unfound one picks the hidden colour.
		for (int i = 0; i < mSelectObjs.Count; ++i)
		{
			var icon = mSelectObjs[i];
			bool is_focus = focus_button == icon;

			string button_id = KuuStr.GetSuffix(icon.gameObject.name, "Item_");
			var image = KuuComp.GetChild<Image>(icon, "Icon");
			bool is_ghost_material = (image.material == mGhostUiMaterial);

			bool is_get_collect_item = StatsSaveData.gi().IsFindCollectObj(button_id);
			var mono_color = is_ghost_material ? 
				(is_get_collect_item ? 
					(is_focus ? mIconGhostObjFocusColor : mIconGhostObjUnFocusColor)
					: mIconGhostObjHiddenColor) 
				: (is_get_collect_item ? 
					(is_focus ? mIconFocusColor : mIconUnFocusColor) 
					: mIconHiddenColor);
			image.color = mono_color;
		}
	}

	/// <summary>
	/// The cursor switches rows when it moves from a ghost with y &gt; 0 or from an object with y
	/// &lt; 0. On a switch it moves inside the other row's list, otherwise it stays inside its own
	/// list.
	/// </summary>
	public override bool OnCursorTryMove(OnPressCaller button_from, Veci2 move)
	{
		bool on_ghost = IsGhostButton(button_from);
		bool is_move_change = (on_ghost && move.y > 0) || (!on_ghost && move.y < 0);
		if ((on_ghost && !is_move_change) || (!on_ghost && is_move_change))
		{
			return kuiPanelManager.GetPanelCursor().TryMoveDefaultInList(move, mSelectGhostButtons);
		}
		else
		{
			return kuiPanelManager.GetPanelCursor().TryMoveDefaultInList(move, mSelectObjs);
		}
	}

	/// <summary>
	/// Only buttons named with an "Item_" suffix react, and only on hover-in. The scroll is
	/// animated (no reset), unlike the jumps done from Init and OnFindOrCompleteAny.
	/// </summary>
	public override void OnHover(GameObject button, bool hover)
	{
		string item_id;
		OnPressCaller caller = button.GetComponent<OnPressCaller>();

		// containerを持つ type( 獲得ボタン )だったら更新
		if (KuuStr.TryGetSuffix(button.name, "Item_", out item_id))
		{
			if (!hover)
			{
				return;
			}

			mSelectIdx = mSelectAnyItems.IndexOf(caller);
			RefleshCaption();
			ScrollTo(caller, false);
			RefleshIconColor();
			return;
		}
	}

	// 都度、解説、名前、実績が変わる
	// keyが解説、名前、実績
	// progressが現在の進行度
	// このprogressが最大値を超えてしまったケースと言うのは考えない、全部を1に戻すと考えて自動修正は掛けない
	private string FindLabelWithLessEqProgress(string key, int progress)
	{
		for (int i = progress; i >= 0; --i)
		{
			string refer_key = string.Format("{0}_{1}", key, i);
			if (MyLocalize.ExistsLabelKey("MainMessage", refer_key))
			{
				return Util.ParseKeywordMarkup(MyLocalize.Get("MainMessage", refer_key));
			}
		}
		Debug.LogError(string.Format("{0}_{1} の数字を減らしてもラベルがありませんでした", key, progress));
		return string.Format("{0}_{1}", key, progress);
	}

	/// <summary>
	/// Tries the primary key, then the secondary key if that is non-empty, then returns the
	/// fallback text. The callers here pass a null secondary key.
	/// </summary>
	private string CalcLabelWithSuffix(string primary_key, string secondary_key, string fallback_str)
	{
		if (MyLocalize.ExistsLabelKey("MainMessage", primary_key))
		{
			// primaryを指定して拾ってみて、無かったらsecondaryを見に行く
			return Util.ParseKeywordMarkup(MyLocalize.Get("MainMessage", primary_key));
		}
		else if (!string.IsNullOrEmpty(secondary_key) && MyLocalize.ExistsLabelKey("MainMessage", secondary_key))
		{
			// 両方見に行けるタイプは見る
			return Util.ParseKeywordMarkup(MyLocalize.Get("MainMessage", secondary_key));
		}
		else
		{
			return fallback_str;
		}
	}

    /// <summary>
    /// Unfound ghosts show "???". Found ghosts take both the title and the description from the
    /// highest label at or below their saved progress.
    /// </summary>
    void SetupCaptionGhost(string ghost_id)
    {
		string level_name = GlobalReference.gi().CalcLevelNameByCollectGhost(ghost_id);

		// 今回特に分けるのは、description, title , progress
		// titleは常にObjectsをbase, ユーザ定義でprogressの値に応じてbaseの値を変える
		string base_title_key = CalcCollectGhostViewNameKey(level_name, ghost_id);
		string base_desc_key = CalcCollectGhostDescriptionKey(level_name, ghost_id);

		string title_label, description_label;

		// 発見済みでなければ???
		if (PlaySaveData.gi().IsFindGhost(ghost_id))
		{
			var progress = PlaySaveData.gi().GetGhostProgress(ghost_id);

			// 存在しなければ着られたところまでのを後ろから当たるまで探る
			// 0を探し当てられなかったら名前が存在しないと叫ぶ
			title_label = FindLabelWithLessEqProgress(base_title_key, progress);
			description_label = FindLabelWithLessEqProgress(base_desc_key, progress);
		}
		else
		{
			title_label = "???";
			description_label = "???";
		}
    
		mHeaderLabel.text = title_label;
		mCaptionLabel.text = description_label;
    }
    
    /// <summary>
    /// Found objects use fixed labels. A missing title falls back to the key itself, and a missing
    /// description falls back to a "Not found" message. This path also shows the caption container.
    /// </summary>
    void SetupCaptionObj(string collect_obj_id)
    {
		string level_name = GlobalReference.gi().CalcLevelNameByCollectObj(collect_obj_id);
		
		string base_view_name_key = CalcCollectObjViewNameKey(level_name, collect_obj_id);
		string base_desc_key = CalcCollectObjDescriptionKey(level_name, collect_obj_id);

		string view_name, description_label;

		// 取得済みなら
		// 内容を書き換える前にそれっぽいラベルがあるか確認
		if (StatsSaveData.gi().IsFindCollectObj(collect_obj_id))
		{
			view_name = CalcLabelWithSuffix(base_view_name_key, null, base_view_name_key);
			description_label = CalcLabelWithSuffix(base_desc_key, null, "Not found " + base_desc_key + " in MainMessage");
		}
		else
		{
			view_name = "???";
			description_label = "???";
		}

		mHeaderLabel.text = view_name;
		mCaptionLabel.text = description_label;
		mCaption.gameObject.SetActive(true);
    }
    
	/// <summary>
	/// Moves the content vertically to the ghost or the object row, then horizontally within that
	/// row, each over 0.1 s. A running tween is killed first so that only one tween writes the
	/// position. With is_reset, Kill(true) completes the tween at once, so the view jumps.
	/// </summary>
	void ScrollTo(OnPressCaller focus_button, bool is_reset)
	{
		bool is_ghost = IsGhostButton(focus_button);
		
		float y = is_ghost ? 0.0f : cCollectObjContentY;
		if (mLerpVertical != null && mLerpVertical.IsActive() && mLerpVertical.IsPlaying())
		{
			mLerpVertical.Kill();
		}
		mLerpVertical = DOTween.To(t =>
		{
			mContent.anchoredPosition3D = new Vector3(mContent.anchoredPosition3D.x, t, 0.0f);
		}, mContent.anchoredPosition3D.y, y, 0.1f);
		if (is_reset)
		{
			mLerpVertical.Kill(true);
		}

		if (is_ghost)
		{
			// The target is the container's local x plus the button's local x minus cOriginalX.
			// The tween runs on the negated container x and writes -t, so the container ends at x
			// = -ghost_x.
			float ghost_x = focus_button.transform.parent.localPosition.x + focus_button.transform.localPosition.x - cOriginalX;
			if (mLerpGhost != null && mLerpGhost.IsActive() && mLerpGhost.IsPlaying())
			{
				mLerpGhost.Kill();
			}
			mLerpGhost = DOTween.To(t =>
			{
				mContainerGhost.anchoredPosition3D = new Vector3(-t, mContainerGhost.anchoredPosition3D.y, 0.0f);
			}, -mContainerGhost.anchoredPosition3D.x, ghost_x, 0.1f);
			if (is_reset)
			{
				mLerpGhost.Kill(true);
			}

			mArrowUp.gameObject.SetActive(true);
			mArrowDown.gameObject.SetActive(false);
			// The left arrow hides on the first ghost and the right arrow hides on the last.
			int button_idx = mSelectGhostButtons.IndexOf(focus_button);
			mArrowLeft.gameObject.SetActive(button_idx != 0);
			mArrowRight.gameObject.SetActive(button_idx != mSelectGhostButtons.Count - 1);
			return;
		}

		// Viewport基本的にアンカーを一番左上にして絶対座標で距離を決める
		float x = focus_button.transform.parent.localPosition.x + focus_button.transform.localPosition.x - cOriginalX;

		// containerが127にある時に、targetが128にいたら移動量を1にする

		// NOTE : content座標を動かしたい時は contentと自身の違いで計算してて、Content動かすのと子を動かすの反対だから反転させてたけど、今回はcontent1つしか使わないようにしたのでそのままにした
		if (mLerpObj != null && mLerpObj.IsActive() && mLerpObj.IsPlaying())
		{
			mLerpObj.Kill();
		}
		mLerpObj = DOTween.To(t =>
		{
			mContainerCollectObj.anchoredPosition3D = new Vector3(-t, mContainerCollectObj.anchoredPosition3D.y, 0.0f);
		}, -mContainerCollectObj.anchoredPosition3D.x, x, 0.1f);
		if (is_reset)
		{
			mLerpObj.Kill(true);
		}

		mArrowUp.gameObject.SetActive(false);
		mArrowDown.gameObject.SetActive(true);
		// Arrow visibility follows the position within mSelectObjs.
		int index = mSelectObjs.IndexOf(focus_button);
		mArrowLeft.gameObject.SetActive(index != 0);
		mArrowRight.gameObject.SetActive(index != mSelectObjs.Count - 1);
	}
    
	/// <summary>
	/// Does nothing while the panel is hidden or the tutorial is active.
	/// </summary>
	private void Update()
    {
	    if (!IsVisible())
	    {
		    return;
	    }
	    
        // チュートリアル中は、不適切な操作を行わせない
	    if (mTutorial.isActiveAndEnabled)
	    {
		    return;
	    }
	    
	    // Hide does not return, so the debug key below is still checked on the same frame.
	    if (MyInput.gi().GetButtonDown("Collection") || MyInput.gi().GetButtonDown("Cancel"))
	    {
		    AudioManager.gi().Play2dSe(SeList.se_62_5, 1.0f, 1.0f);
	    	Hide();
	    }
	    
	    // Debug key: marks every collectible object found, starts every unfound ghost at progress
	    // 0 and advances every found one by 1, then redraws the icon colours.
	    if (MyInput.gi().GetDebugKeyDown(UnityEngine.InputSystem.Key.O))
	    {
		    foreach (StageInfo stage_info in GlobalReference.gi().mStageInfos)
		    {
			    foreach (CollectObjInfo obj_info in stage_info.mObjInfos)
			    {
			    	StatsSaveData.gi().FindCollectObj(obj_info.Id);
			    }
			    foreach (CollectGhostInfo ghost_info in stage_info.mGhostInfos)
			    {
				    if (PlaySaveData.gi().IsFindGhost(ghost_info.Id))
				    {
					    PlaySaveData.gi().TryProgressGhost(ghost_info.Id, PlaySaveData.gi().GetGhostProgress(ghost_info.Id) + 1);
				    }
				    else
				    {
					    PlaySaveData.gi().TryProgressGhost(ghost_info.Id, 0);
				    }
			    }
		    }
			RefleshIconColor();
	    }
    }
    
    /// <summary>
    /// Searches all buttons by their "Item_" id and focuses the first match, with cursor start,
    /// colours, a jump scroll and the caption. An unknown id only logs a warning.
    /// </summary>
    public void OnFindOrCompleteAny(string collecct_any_id)
    {
	    for (int i = 0; i < mSelectAnyItems.Count; i++)
	    {
		    var button = mSelectAnyItems[i];
		    var item_id = KuuStr.GetSuffix(button.gameObject.name, "Item_");
		    if (item_id == collecct_any_id)
		    {
			    mSelectIdx = i;
			    kuiPanelManager.SetCursorStartButton(mSelectAnyItems[i]);
			    RefleshIconColor();
			    RefleshScrollNow();
			    RefleshCaption();
			    return;
		    }
	    }
	    Debug.LogWarningFormat("{0} はコレクションUIに登録されていません", collecct_any_id);
    }
    
    /// <summary>
    /// Scrolls to the current selection with reset, so the view jumps without animation.
    /// </summary>
    void RefleshScrollNow()
    {
	    ScrollTo(mSelectAnyItems[mSelectIdx], true);
    }
    
    /// <summary>
    /// Colours for normal object icons: found and focused, found but unfocused, not yet found.
    /// </summary>
    public Color mIconFocusColor;
    public Color mIconUnFocusColor;
    public Color mIconHiddenColor;

	/// <summary>
	/// Colours for object icons that use mGhostUiMaterial, in the same three states.
	/// </summary>
	public Color mIconGhostObjFocusColor;
	public Color mIconGhostObjUnFocusColor;
	public Color mIconGhostObjHiddenColor;

    /// <summary>
    /// Colours for ghost icons, chosen by found state and focus.
    /// </summary>
    public Color mIconGhostFocusColor;
    public Color mIconGhostUnFocusColor;
    public Color mIconGhostHiddenColor;

	/// <summary>
	/// Colours for a ghost's progress marker, chosen by focus.
	/// </summary>
	public Color mGhostProgressIconFocusColor;
	public Color mGhostProgressIconUnFocusColor;
    
    /// <summary>
    /// Compared by reference with each object icon's material to pick its palette.
    /// </summary>
    public Material mGhostUiMaterial;
	
	/// <summary>
	/// Stage tab colours: the focused item's stage tab against all the other tabs.
	/// </summary>
	public Color mTabColorFocus;
	public Color mTabColorNormal;

	/// <summary>
	/// Moved only vertically, to switch between the ghost row and the object row.
	/// </summary>
	[SerializeField, Child("Monitor/ScrollView/Viewport/Content", loggingIfNotFound:true)]
	RectTransform mContent = null;
	// コレクトオブジェクトのコンテナ
    [SerializeField, Child("Monitor/ScrollView/Viewport/Content/CollectObj", loggingIfNotFound:true)]
    RectTransform mContainerCollectObj = null;
	// ゴーストのコンテナ
	[SerializeField, Child("Monitor/ScrollView/Viewport/Content/Ghost", loggingIfNotFound:true)]
	RectTransform mContainerGhost = null;

	[SerializeField, Child("Monitor/Header", loggingIfNotFound:true)]
	Text mHeaderLabel = null;
	[SerializeField, Child("Monitor/Caption/Description", loggingIfNotFound:true)]
	TMPro.TextMeshProUGUI mCaptionLabel = null;

	[SerializeField, Child("Monitor/Caption", loggingIfNotFound:true)]
	Transform mCaption = null;

	/// <summary>
	/// One container per stage, in stage order, with index i matching tab i.
	/// </summary>
	[SerializeField]
    RectTransform[] mStageObjContainers = null;
	[SerializeField]
	RectTransform[] mStageGhostContainers = null;


	[SerializeField]
	Image[] mTabIcons = null;

    [SerializeField, Child("CollectionTutorial", loggingIfNotFound:true)]
    CollectionTutorial mTutorial = null;

	[SerializeField, Brother("2dCamera", loggingIfNotFound:true)]
	Camera mCamera2d = null;
		
	[SerializeField, Child("Monitor/Arrow/Up", loggingIfNotFound:true)]
	Transform mArrowUp = null;
	
	[SerializeField, Child("Monitor/Arrow/Down", loggingIfNotFound:true)]
	Transform mArrowDown = null;
	
	[SerializeField, Child("Monitor/Arrow/Right", loggingIfNotFound:true)]
	Transform mArrowRight = null;
	
	[SerializeField, Child("Monitor/Arrow/Left", loggingIfNotFound:true)]
	Transform mArrowLeft = null;
	
	public bool mIsDrawDebugGhostProgress = false;

	/// <summary>
	/// Kept so that the next ScrollTo can kill a tween that is still running before starting a new
	/// one.
	/// </summary>
	Tweener mLerpObj;
	Tweener mLerpGhost;
	Tweener mLerpVertical;

	/// <summary>
	/// Subtracted from the item's x, so the focused item ends up this far from the container's
	/// origin.
	/// </summary>
	const float cOriginalX = 89.0f;
	/// <summary>
	/// Content y that brings the object row into view; the ghost row uses 0.
	/// </summary>
	const float cCollectObjContentY = -115.5f;

	/// <summary>
	/// Index into mSelectAnyItems for the focused item. It starts at 0.
	/// </summary>
	int mSelectIdx;

	// チュートリアルが行われた最初の開闢の場合、オープンアニメーションの関係上UIが構築され終わるまで待たなければならない、そのためのフラグ
	bool mIsStartTutorial = false;
	
    /// <summary>
    /// Links a ghost's button, its info from GlobalReference and its id taken from the button name.
    /// </summary>
    public struct SelectGhost
    {
	    public OnPressCaller mOnPressCaller;
	    public CollectGhostInfo mCollectInfo;
	    public string mGhostId;
    }
}
