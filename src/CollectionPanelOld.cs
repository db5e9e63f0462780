/*
 * Shows collectible items grouped into one container per stage, with a tab for each reached stage,
 * and updates a caption, icon tints and a horizontal scroll as the cursor moves. Awake builds
 * mStageCollections from the active children of each stage container and then hides every
 * container. ChangeTab shows one container, rebuilds the cursor's control list from the tab
 * buttons plus that stage's items, and refreshes the scroll, caption, tab tint and icon colors.
 * mSelectCollectInStageIdx keeps the selected item for each stage, so returning to a tab restores
 * its selection. Hovering and OnFindObj change the selection, and Update closes the panel on the
 * Collection or Cancel button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Constant;
using System.Collections.Generic;
using System;

public class CollectionPanelOld : KuiPanelControl
{
    /// <summary>
    /// RefleshIconColor picks from these tints: the focus and unfocus pair for found items, the
    /// ghost pair when an icon uses mGhostUiMaterial, and the hidden tint for items not yet found.
    /// </summary>
    public Color mIconFocusColor;
    public Color mIconUnFocusColor;
    public Color mIconHiddenColor;
    public Color mIconGhostFocusColor;
    public Color mIconGhostUnFocusColor;
    /// <summary>
    /// Tint for every tab icon except the current tab, which is white.
    /// </summary>
    public Color mTabUnFocusColor;

    /// <summary>
    /// Compared by reference with each item icon's material to decide whether the ghost tints
    /// apply.
    /// </summary>
    public Material mGhostUiMaterial;

    [SerializeField] RectTransform mContent;
    [SerializeField] Text mCaptionHeader;
    [SerializeField] Text mCaptionDescription;
    /// <summary>
    /// Holds one container per stage, indexed like mTabButtons and mStageCollections. Only the
    /// current tab's container stays active.
    /// </summary>
    [SerializeField] RectTransform[] mStageObjContainers;
    [SerializeField] OnPressCaller[] mTabButtons;
    [SerializeField] Image mFocusIcon;
    /// <summary>
    /// Local position the focus icon moves to when an item is hovered, as opposed to a tab.
    /// </summary>
    [SerializeField] Vector3 mFocusCollectCenterPos;

    /// <summary>
    /// Keeps the running scroll coroutine so that LerpScrollTo can stop it before starting a new
    /// one.
    /// </summary>
    Coroutine mLerpScroll;
    /// <summary>
    /// Index of the stage being shown. It is -1 until ChangeTab first runs, and ChangeTab relies on
    /// that value to skip hiding a previous container.
    /// </summary>
    int mTabIdx;
    /// <summary>
    /// Selected item index for each stage, with one entry per container, each starting at 0.
    /// </summary>
    List<int> mSelectCollectInStageIdx;
    /// <summary>
    /// Holds the tab buttons for reached stages only. It is empty when tabs are disabled.
    /// </summary>
    List<OnPressCaller> mTabButtonList;

    /// <summary>
    /// Holds only the current tab's items and is rebuilt by ChangeTab. Cursor moves and the stored
    /// selection indices refer to this list.
    /// </summary>
    List<OnPressCaller> mCollectionButtonList = new List<OnPressCaller>();
    /// <summary>
    /// Active item buttons of every stage, built once in Awake in container order.
    /// </summary>
    List<List<OnPressCaller>> mStageCollections = new List<List<OnPressCaller>>();

    /// <summary>
    /// Subtracted from an item's local x when scrolling, so the selected item lands at x = 240
    /// inside the content's parent. For example, an item at x 1000 moves the content to -760.
    /// </summary>
    const float cOriginalX = 240f;
    /// <summary>
    /// False when the reached stage is Tl1Ex. In that case, moving down from an item never jumps to
    /// the tab row.
    /// </summary>
    bool mIsTabEnable;

    protected override void Awake()
    {
        base.Awake();

        // TabButton初期化
        {
            mTabButtonList = new List<OnPressCaller>();
            // Tab i is kept only if i <= max_enter_idx. For example, with a max of 2, tabs 0 to 2
            // stay and the rest are deactivated.
            int max_enter_idx = SaveData.gi().GetPlaySaveData().GetEnterLevelIdxMax();
            for(int i = 0; i < mTabButtons.Length; i ++)
            {
                if(i <= max_enter_idx)
                {
                    mTabButtonList.Add(mTabButtons[i]);
                }
                else
                {
                    mTabButtons[i].gameObject.SetActive(false);
                }
            }

            // 到達済みステージがTl1Exのとき
            // タブは使用しない
            if (max_enter_idx == (int)eLevelIndex.Tl1Ex)
            {
                // With this list empty, ChangeTab adds no tabs to the cursor controls and
                // RefleshTabFocus tints nothing.
                mTabButtonList.Clear();
                mTabButtons[0].gameObject.SetActive(false);
                mIsTabEnable = false;
            }
            else
            {
                mIsTabEnable = true;
            }
        }

        // 現在ステージの位置をFocus
        string current_level_name = Global.gi().GetLevelName();

        mSelectCollectInStageIdx = new List<int>();

        int stage_idx = 0;
        // Only active children become item buttons, so an inactive child is never shown or reached
        // by the cursor. Each container stays hidden until ChangeTab activates it, and its
        // selection starts at 0.
        foreach (var obj_container in mStageObjContainers)
        {
            mStageCollections.Add(new List<OnPressCaller>());
            foreach (Transform child in obj_container.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    OnPressCaller button = KuuComp.Get<OnPressCaller>(this, child);
                    mStageCollections[stage_idx].Add(button);
                }
            }
            obj_container.gameObject.SetActive(false);
            mSelectCollectInStageIdx.Add(0);
            stage_idx++;
        }

        // 位置Focus
        mTabIdx = -1;

        // もしProductLevelならSelectをそこへ移動
        if (Global.IsProductLevel(current_level_name))
        {
            // For a product level, ChangeTab opens that stage and the cursor starts on its stored
            // item, which is index 0 at this point.
            int tab_idx = Global.GetProductLevelIdx(current_level_name);
            ChangeTab(tab_idx);

            // When the current level is not a product level mTabIdx stays -1, and OnShow opens
            // the first tab.
            var first_btn = mStageCollections[mTabIdx][mSelectCollectInStageIdx[mTabIdx]];
            this.kuiPanelManager.SetCursorStartButton(first_btn);
        }
    }

    /// <summary>
    /// Takes the item id from the text after "Item_" in the selected button's object name.
    /// RefleshIconColor and OnFindObj use the same naming rule to link buttons to save data.
    /// </summary>
    void RefleshCaption()
    {
        string last_collect_id = KuuStr.GetSuffix(mStageCollections[mTabIdx][mSelectCollectInStageIdx[mTabIdx]].gameObject.name, "Item_");
        SetupCaption(last_collect_id);
    }

    //===============================
    // Override
    //===============================

    public override void OnShow()
    {
        // Mathf.Max turns the initial -1 into tab 0. If Awake already opened this tab, ChangeTab
        // returns at once because the index is unchanged, and no refresh runs.
        ChangeTab(Mathf.Max(mTabIdx, 0));
    }

    /// <summary>
    /// Recolors the items of every stage, not just the shown one. An item not found in the stats
    /// save gets the hidden tint whether or not it is selected. A found item gets a focus or
    /// unfocus tint, taken from the ghost pair when its icon uses mGhostUiMaterial. Only the
    /// current tab's selected index counts as selected.
    /// </summary>
    void RefleshIconColor()
    {
        for (int stage_idx = 0; stage_idx < mStageCollections.Count; stage_idx++)
        {
            var collect_list = mStageCollections[stage_idx];

            for (int item_idx = 0; item_idx < collect_list.Count; item_idx++)
            {
                var collect = collect_list[item_idx];
                bool is_select = mTabIdx == stage_idx && mSelectCollectInStageIdx[mTabIdx] == item_idx;
                string collect_id = KuuStr.GetSuffix(collect.gameObject.name, "Item_");
                var icon = KuuComp.GetChild<Image>(collect, "Icon");
                bool is_ghost_ui = icon.material == mGhostUiMaterial;
                Color icon_color = StatsSaveData.gi().IsFindCollectObj(collect_id) ?
                                   (is_ghost_ui ? (is_select ? mIconGhostFocusColor : mIconGhostUnFocusColor) // 幽霊は専用
                                                : (is_select ? mIconFocusColor : mIconUnFocusColor)) // 通常はカーソル当たってるかだけ
                                   : mIconHiddenColor;
                icon.color = icon_color;
            }
        }
    }

    /// <summary>
    /// From a tab, a positive y move jumps to the current tab's selected item, and other moves step
    /// along the tab row. From an item, a negative y move jumps to the current tab button when tabs
    /// are enabled; otherwise the move stays within the current items. Returning true reports the
    /// move as handled.
    /// </summary>
    public override bool OnCursorTryMove(OnPressCaller button_from, Veci2 move)
    {
        // タブ中
        if(mTabButtonList.Contains(button_from))
        {
            if(move.y > 0)
            {
                kuiPanelManager.GetPanelCursor().SetCursor(mCollectionButtonList[mSelectCollectInStageIdx[mTabIdx]], true);
                return true;
            }
            else
            {
                return kuiPanelManager.GetPanelCursor().TryMoveDefaultInList(move, mTabButtonList);
            }
        }
        else
        {
            if(move.y < 0 && mIsTabEnable)
            {
                kuiPanelManager.GetPanelCursor().SetCursor(mTabButtonList[mTabIdx], true);
                return true;
            }
            else
            {
                return kuiPanelManager.GetPanelCursor().TryMoveDefaultInList(move, mCollectionButtonList);
            }
        }
    }

    /// <summary>
    /// Returns early when idx is already shown. Otherwise it hides the previous container and hands
    /// the panel manager a fresh control array: all tab buttons followed by the new stage's items.
    /// mCollectionButtonList is rebuilt to match. The refresh calls come last because each one
    /// reads mTabIdx and mCollectionButtonList, and the scroll jumps immediately instead of easing.
    /// </summary>
    void ChangeTab(int idx)
    {
        if (mTabIdx == idx) return;

        // 反映前準備
        if (mTabIdx >= 0)
        {
            mStageObjContainers[mTabIdx].gameObject.SetActive(false);
        }

        mTabIdx = idx;

        // 反映
        List<OnPressCaller> controll_list = new List<OnPressCaller>();
        mCollectionButtonList.Clear();

        foreach (var tab_button in mTabButtonList)
        {
            controll_list.Add(tab_button);
        }

        mStageObjContainers[mTabIdx].gameObject.SetActive(true);
        foreach (var collect_button in mStageCollections[mTabIdx])
        {
            controll_list.Add(collect_button);
            mCollectionButtonList.Add(collect_button);
        }
        // The cursor can reach only the buttons in this array, so items of hidden stages drop out
        // of navigation.
        kuiPanelManager.mPointControlls = controll_list.ToArray();
        kuiPanelManager.GetPanelCursor().RefleshCtrlButtons();

        RefleshScrollNow();
        RefleshCaption();
        RefleshTabFocus();
        RefleshIconColor();
    }
    void RefleshTabFocus()
    {
        foreach (var tab_button in mTabButtonList)
        {
            // Each tab is compared by reference with the button at mTabIdx.
            bool is_focus = mTabButtonList[mTabIdx] == tab_button;
            Color color = is_focus ? Color.white : mTabUnFocusColor;

            var icon = KuuComp.GetChild<Image>(tab_button, "Icon");
            icon.color = color;
        }
    }

    public override void OnHover(GameObject button, bool hover)
    {
        var on_press = button.GetComponent<OnPressCaller>();

        // Hovering a tab switches to it at once. Leaving a tab does nothing, so the last hovered
        // tab stays open.
        if (mTabButtonList.Contains(on_press))
        {
            // ホバー解除時は何もしない
            if (!hover) return;

            int tab_idx = mTabButtonList.IndexOf(on_press);

            ChangeTab(tab_idx);

            // 最後に押したボタンの位置にFocusIconを持ってく
            var last_rec_trans = mTabButtonList[tab_idx].GetComponent<RectTransform>();
            // Places the focus icon below the tab's center by 30% of the tab's world height: the
            // rect size scaled by lossyScale, times 0.3, along -up. For example, a tab 100 high at
            // scale 1 puts the icon 30 units below its center.
            mFocusIcon.transform.position =
                mTabButtonList[tab_idx].transform.position +
                Vector3.Scale(-Vector3.up,
                    Vector3.Scale(last_rec_trans.transform.lossyScale, last_rec_trans.rect.size) * 0.3f);
        }
        else
        {
            string collect_obj_id;
            // Only objects whose name carries "Item_" count as items; other hovered buttons are
            // ignored.
            if (KuuStr.TryGetSuffix(button.name, "Item_", out collect_obj_id))
            {
                // ホバー解除時は何もしない
                if (!hover) return;

                // Stores the hovered item's position in the current tab list as that stage's
                // selection. It then scrolls smoothly, unlike ChangeTab's immediate jump.
                mSelectCollectInStageIdx[mTabIdx] = mCollectionButtonList.IndexOf(on_press);
                RefleshCaption();
                LerpScrollTo(on_press);
                RefleshIconColor();


                mFocusIcon.transform.localPosition = mFocusCollectCenterPos;
            }
        }
    }

    void SetupCaption(string collect_obj_id)
    {
        // Keys are built from the level derived from the item id: an id X in level L reads
        // ObjectViewName/L/X and ObjectDescription/L/X from the "MainMessage" label. An item not
        // yet found shows "???" for both. A missing name key falls back to the raw id, and a
        // missing description falls back to a notice naming the csv.
        string level_name = GlobalReference.gi().CalcLevelNameByCollectObj(collect_obj_id);
        string label_name = "MainMessage";
        string name_key = $"ObjectViewName/{level_name}/{collect_obj_id}";
        string description_key = $"ObjectDescription/{level_name}/{collect_obj_id}";

        string view_name;
        string description;

        if (!StatsSaveData.gi().IsFindCollectObj(collect_obj_id))
        {
            view_name = "???";
            description = "???";
        }
        else
        {
            // 説明文
            if (MyLocalize.ExistsLabelKey(label_name, description_key))
            {
                description = MyLocalize.Get(label_name, description_key);
            }
            else
            {
                description = "Not found in " + label_name + ".csv";
            }

            // 名称
            if (MyLocalize.ExistsLabelKey(label_name, name_key))
            {
                view_name = MyLocalize.Get(label_name, name_key);
            }
            else
            {
                view_name = collect_obj_id;
            }
        }

        mCaptionHeader.text = view_name;
        mCaptionDescription.text = description;
    }

    void SetScrollTo(OnPressCaller focus_button)
    {
        // Only x is set; y and z are forced to 0.
        mContent.GetComponent<RectTransform>().anchoredPosition3D = -new Vector3(focus_button.transform.localPosition.x - cOriginalX, 0f, 0f);
    }

    void LerpScrollTo(OnPressCaller focus_button)
    {
        float aim_x = focus_button.transform.localPosition.x - cOriginalX;

        // Stops any running scroll first, so two coroutines never write the content position at
        // the same time.
        if (mLerpScroll != null)
        {
            StopCoroutine(mLerpScroll);
        }

        mLerpScroll = StartCoroutine(LerpScroll_Ie(aim_x));
    }

    System.Collections.IEnumerator LerpScroll_Ie(float aim_x)
    {
        // Starts from the current offset, negated back into aim space, and interpolates linearly
        // to aim_x over a duration of 0.1, writing the negated value on each step.
        var from = -mContent.GetComponent<RectTransform>().anchoredPosition3D.x;

        yield return KuuCr.For(this, 0.1f, (time, time_max) =>
        {
            mContent.GetComponent<RectTransform>().anchoredPosition3D = -new Vector3(KuuMath.CalcIpLerp(from, aim_x, time / time_max, eIpType.Linear), 0f, 0f);
        });
    }

    void Update()
    {
        // Input is read only while the panel is visible.
        if (!IsVisible()) return;

        // メニュー表示
        {
            if (Input.GetButtonDown("Collection") ||
                Input.GetButtonDown("Cancel"))
            {
                AudioManager.gi().Play2dSe("switchKettle");
                Hide();
            }
        }

        // デバッグ発見全部オープン
        if (MyInput.gi().GetDebugKeyDown(UnityEngine.InputSystem.Key.O))
        {
            // Debug key O marks every collectible of every stage as found and then recolors the
            // icons. The caption is not refreshed here.
            foreach (var stage in GlobalReference.gi().mStageInfos)
            {
                foreach (var obj_info in stage.mObjInfos)
                {
                    StatsSaveData.gi().FindCollectObj(obj_info.Id);
                }
            }
            RefleshIconColor();
        }
    }

    public void OnFindObj(string collect_obj_id)
    {
        // Switches to the item's stage, selects the matching item and makes it the cursor start,
        // then recolors, scrolls immediately and refreshes the caption. If no button in that stage
        // carries the id, a warning is logged and the tab change remains.
        int stage_idx = GlobalReference.gi().CalcLevelIdxByCollectObj(collect_obj_id);

        // Tabタブを発見対象のステージに遷移
        ChangeTab(stage_idx);

        var collect_list = mStageCollections[stage_idx];
        for (int item_idx = 0; item_idx < collect_list.Count; item_idx++)
        {
            string list_item_id = KuuStr.GetSuffix(collect_list[item_idx].gameObject.name, "Item_");
            if (list_item_id == collect_obj_id)
            {

                mSelectCollectInStageIdx[stage_idx] = item_idx;
                kuiPanelManager.SetCursorStartButton(collect_list[item_idx]);
                RefleshIconColor();
                RefleshScrollNow();
                RefleshCaption();
                return;
            }
        }

        Debug.LogWarningFormat($"{collect_obj_id} はステージ[{stage_idx}]のコレクションUIに登録されていません");
    }

    void RefleshScrollNow()
    {
        // Reads the current tab's stored selection from mCollectionButtonList, so ChangeTab must
        // have filled that list first.
        SetScrollTo(mCollectionButtonList[mSelectCollectInStageIdx[mTabIdx]]);
    }
}
