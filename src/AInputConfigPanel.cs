/*
 * Base panel for rebinding input: subclasses supply the device check, the cancel control, the
 * usable controls, the binding group and the replaceable action paths, and the panel hands them to
 * MyInput's interactive rebind. Presses are routed by button name or by the cell component on the
 * button's parent: a binding cell starts an async rebind, an exchange cell swaps two bindings, and
 * the default button asks for confirmation before resetting. Each rebind, reset, show or device
 * change ends by redrawing the cells through UpdateAllActionCells. mIsYield is set on show and
 * cleared on close, and IsYield exposes it to callers.
 */
using System.Collections.Generic;
using UniRx.Async;
using Kuu.Controller.InputSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// 入力設定パネルの基底クラス
/// </summary>
public abstract class AInputConfigPanel : KuiPanelControl
{
    /// <summary>
    /// Source buttons for the list-based cursor moves; Awake copies both arrays into lists, which
    /// OnCursorTryMove searches and passes to the cursor.
    /// </summary>
    public OnPressCaller[] mVerticalMoveButtons;
    public OnPressCaller[] mHorizontalMoveButtons;
    private List<OnPressCaller> mVerticalMoveButtonsList;
    private List<OnPressCaller> mHorizontalMoveButtonsList;
    [SerializeField, Brother("YesNoDialogPanel")]
    private YesNoDialogPanel mYesNoPanel;

    /// <summary>
    /// These hooks go unchanged to MyInput.InteractiveRebindAsync; InputGroup also limits which
    /// bindings the reset calls touch.
    /// </summary>
    protected abstract InputControl CancelRebindControl { get; }
    protected abstract IEnumerable<string> UsableControls { get; }
    protected abstract string InputGroup { get; }
    protected abstract ISet<string> ReplacableActionPaths { get; }
    protected abstract bool IsDeviceConnected();
    bool mIsYield;

    protected override void Awake()
    {
        base.Awake();
        mVerticalMoveButtonsList = new List<OnPressCaller>(mVerticalMoveButtons);
        mHorizontalMoveButtonsList = new List<OnPressCaller>(mHorizontalMoveButtons);
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so each enable and disable pair leaves no
    /// extra listener behind.
    /// </summary>
    private void OnEnable()
    {
        // 接続デバイスが変更されたらセルを更新する
        MyInput.gi().OnLastDeviceChanged.AddListener(OnLastDeviceChanged);
        MyInput.gi().OnDeviceChanged.AddListener(OnDeviceChanged);
    }

    private void OnDisable()
    {
        if (GlobalBase.isApplicationQuit)
        {
            return;
        }
        MyInput.gi().OnDeviceChanged?.RemoveListener(OnDeviceChanged);
        MyInput.gi().OnLastDeviceChanged?.RemoveListener(OnLastDeviceChanged);
    }

    public override void OnShow()
    {
        base.OnShow();
        UpdateAllActionCells();
        // The cursor starts on the first point control, so the panel needs at least one.
        kuiPanelManager.SetCursorStartButton(kuiPanelManager.mPointControlls[0]);
        mIsYield = true;
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        base.OnPress(button, isPress);
        if (isPress)
        {
            if (button.name == "CloseButton")
            {
                AudioManager.gi().PlayCancelSe();
                this.Hide();
                mIsYield = false;
            }

            if (button.name == "SetDefaultButton")
            {
                AudioManager.gi().PlaySubmitSe();
                ConfirmAndSetDefault().Forget();
            }

            // Cells are found on the button's parent, not the button; with no connected device the
            // disable sound plays and nothing is rebound.
            if (button.transform.parent.TryGetComponent(out InputBindingCell bind_cell))
            {
                if (!this.IsDeviceConnected())
                {
                    AudioManager.gi().PlayDisableSe();
                    return;
                }
                AudioManager.gi().PlaySubmitSe();
                RebindAsync(bind_cell).Forget();
            }

            if (button.transform.parent.TryGetComponent(out ExchangeBindingCell exchange_bind_cell))
            {
                if (!this.IsDeviceConnected())
                {
                    AudioManager.gi().PlayDisableSe();
                    return;
                }
                AudioManager.gi().PlaySubmitSe();
                ExchangeBindings(exchange_bind_cell);
            }
        }
    }

    protected async UniTask RebindAsync(InputBindingCell cell)
    {
        // The cell is drawn with both flags true while waiting for input; UpdateAllActionCells
        // later redraws it with false for the first flag.
        cell.UpdateView(true, true);
        // Actions stay disabled for the whole rebind, so the press that picks the new control does
        // not also fire an action.
        MyInput.gi().DisableAllActions();
        bool is_rebind = await MyInput.gi().InteractiveRebindAsync(cell.Action, cell.BindingId,
            CancelRebindControl, UsableControls, InputGroup, ReplacableActionPaths);
        if (is_rebind)
        {
            AudioManager.gi().PlaySubmitSe();
        }
        else
        {
            AudioManager.gi().PlayCancelSe();
        }
        // Actions come back only one frame after the rebind finished, not in the same frame as the
        // press.
        await UniTask.Yield();
        MyInput.gi().EnableAllActions();
        UpdateAllActionCells();
    }

    protected void ExchangeBindings(ExchangeBindingCell cell)
    {
        var bind_a = MyInput.gi().GetBinding(cell.BindingIdA);
        var bind_b = MyInput.gi().GetBinding(cell.BindingIdB);
        // Not rebound means neither binding has an override; crossed means each override equals
        // the other's default path.
        var is_not_rebind = !bind_a.hasOverrides && !bind_b.hasOverrides;
        // Example: A defaults to X and B to Y with no overrides, so the second block overrides A
        // to Y and B to X. The next press finds A.path X equal to B.overridePath X and
        // A.overridePath Y equal to B.path Y, so both actions are reset. If only one binding is
        // overridden and they are not crossed, neither block runs.
        var is_cross_binds = bind_a.path == bind_b.overridePath && bind_a.overridePath == bind_b.path;
        var is_device_connected = IsDeviceConnected();

        if (is_cross_binds)
        {
            // The reset clears every override of both actions within InputGroup, not only the two
            // bindings.
            MyInput.gi().ResetRebindings(new[] { cell.ActionA.name, cell.ActionB.name }, InputGroup);
            cell.UpdateView(is_device_connected);
        }

        if (is_not_rebind)
        {
            MyInput.gi().Rebind(cell.BindingIdA, bind_b.path);
            MyInput.gi().Rebind(cell.BindingIdB, bind_a.path);
            cell.UpdateView(is_device_connected); ;
        }
    }

    private void UpdateAllActionCells()
    { 
        // The device check is read once and given to every cell in the walk over the point
        // controls.
        var is_device_connected = this.IsDeviceConnected();
        foreach (var button_to in kuiPanelManager.mPointControlls)
        {
            if (button_to.transform.parent.TryGetComponent(out InputBindingCell bind_cell))
            {
                bind_cell.UpdateView(false, is_device_connected);
            }
            if (button_to.transform.parent.TryGetComponent(out ExchangeBindingCell exchange_bind_cell))
            {
                exchange_bind_cell.UpdateView(is_device_connected);
            }
        }
    }

    private async UniTask ConfirmAndSetDefault()
    {
        // Control is off while the dialog is open and is turned back on in both branches only
        // after the dialog has hidden.
        kuiPanelManager.DisableControl();
        await mYesNoPanel.StartDialog(MyLocalize.Get("MainMessage", "Confirm/SettingsSetDefault"));
        if (mYesNoPanel.IsYes())
        {
            AudioManager.gi().PlaySubmitSe();
            // The group is reset first, then the list stored in SaveData is applied again before
            // the cells are redrawn.
            MyInput.gi().ResetRebindings(this.InputGroup);
            MyInput.gi().ApplyRebindingList(SaveData.gi().mInputConfigs);
            UpdateAllActionCells();

            await mYesNoPanel.HideTs();
            kuiPanelManager.EnableControl();
        }
        else
        {
            AudioManager.gi().PlayCancelSe();

            await mYesNoPanel.HideTs();
            kuiPanelManager.EnableControl();
        }
    }

    #region : Movable

    /// <summary>
    /// The vertical list is tried first, then the horizontal; false means neither list moved the
    /// cursor.
    /// </summary>
    public override bool OnCursorTryMove(OnPressCaller button_from, Veci2 move)
    {
        if (mVerticalMoveButtonsList.Contains(button_from))
        {
            if (kuiPanelManager.GetPanelCursor().TryMoveDefaultInList(move, mVerticalMoveButtonsList))
            {
                return true;
            }
        }
        if (mHorizontalMoveButtonsList.Contains(button_from))
        {
            if (kuiPanelManager.GetPanelCursor().TryMoveDefaultInList(move, mHorizontalMoveButtonsList))
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    public bool IsYield()
    {
        return mIsYield;
    }

    #region : MyInput

    /// <summary>
    /// Both device events lead to a full redraw, since the connection state changes how each cell
    /// is drawn.
    /// </summary>
    void OnDeviceChanged(InputDevice device, InputDeviceChange change)
    {
        UpdateAllActionCells();
    }

    void OnLastDeviceChanged(InputDevice device)
    {
        UpdateAllActionCells();
    }

    #endregion
}
