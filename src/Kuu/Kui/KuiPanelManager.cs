// Kui: a panel's input: moves its cursor over mPointControlls, presses the cursor's button on Submit and the close button on Cancel.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owned by one panel. Each frame, Tick moves the mark named "Cursor" onto the current button. Only
/// while IsControllable does it turn Horizontal/Vertical presses into cursor moves, Submit into a
/// press of the cursor's button, and Cancel into a press of the cancel button.
/// </summary>
public class KuiPanelManager
{
    /// <summary> The panel's buttons; gathered from its children (not those of nested panels) unless set. </summary>
    public OnPressCaller[] mPointControlls;
    /// <summary> Pressed on Cancel; when unset, the control named "CloseButton". </summary>
    internal OnPressCaller mCancelButton;

    /// <summary>
    /// Created with this manager, so the cursor reads Panel and Controls through it.
    /// </summary>
    readonly KuiPanelCursor mCursor;
    OnPressCaller mStartButton;
    /// <summary>
    /// Starts true. DisableControl stops Tick and OnPressCaller.Press from acting while the panel
    /// stays shown.
    /// </summary>
    bool mIsControl = true;
    Transform mCursorMark;
    /// <summary>
    /// The Find for "Cursor" runs only once. A mark that was missing then is not searched for
    /// again.
    /// </summary>
    bool mIsMarkSearched;
    bool mIsGathered;

    internal KuiPanelManager(KuiPanelControl panel)
    {
        Panel = panel;
        mCursor = new KuiPanelCursor(this);
    }

    internal KuiPanelControl Panel { get; }

    public void EnableControl() => mIsControl = true;
    public void DisableControl() => mIsControl = false;
    public bool IsEasing() => Panel.IsEasing();
    public KuiPanelCursor GetPanelCursor() => mCursor;

    /// <summary> The button the cursor goes to when the panel is shown. </summary>
    public void SetCursorStartButton(KuiComponent button)
    {
        // A component that is itself an OnPressCaller is used as is. Otherwise the OnPressCaller
        // on its GameObject is used, or null if there is none.
        mStartButton = button == null ? null : button as OnPressCaller ?? button.GetComponent<OnPressCaller>();
    }

    /// <summary>
    /// All must hold: control enabled, the panel active and enabled, and the panel visible and
    /// stable.
    /// </summary>
    internal bool IsControllable() => mIsControl && Panel != null && Panel.isActiveAndEnabled && Panel.IsVisibleAndStable();

    internal IList<OnPressCaller> Controls
    {
        get
        {
            GatherIfNeed();
            return mPointControlls;
        }
    }

    internal void GatherIfNeed()
    {
        // An empty gathered list is gathered again (the buttons may have been added after Awake).
        if (mPointControlls != null && (mPointControlls.Length > 0 || !mIsGathered)) return;
        mIsGathered = true;
        var list = new List<OnPressCaller>();
        Gather(Panel.transform, list);
        mPointControlls = list.ToArray();
    }

    static void Gather(Transform parent, List<OnPressCaller> list)
    {
        foreach (Transform child in parent)
        {
            // A child that is a panel is skipped with all its descendants, so a nested panel's
            // buttons stay with that panel's own manager.
            if (child.GetComponent<KuiPanelControl>() != null) continue;
            var button = child.GetComponent<OnPressCaller>();
            if (button != null) list.Add(button);
            // Depth first: a button's child buttons come right after it, so list order follows
            // hierarchy order.
            Gather(child, list);
        }
    }

    internal OnPressCaller FirstSelectable()
    {
        foreach (var button in Controls)
        {
            if (button != null && button.IsSelectable()) return button;
        }
        return null;
    }

    internal void OnPanelShow()
    {
        var current = mCursor.Current;
        // The start button comes first, then the button the cursor was on before, then the first
        // selectable one. For example, a hidden start button falls through to the previous cursor.
        var button = mStartButton != null && mStartButton.IsSelectable() ? mStartButton
            : current != null && current.IsSelectable() ? current : FirstSelectable();
        // Notified even when the button is unchanged, so the panel hears OnHover(button, true) on
        // each show.
        mCursor.SetCursor(button, true);
    }

    internal void Tick()
    {
        // The mark follows the cursor even while input is off, such as during easing.
        UpdateCursorMark();
        if (!IsControllable()) return;
        var input = MyInput.gi();
        if (input == null) return;

        // Only the sign of the raw axis counts. A press read while the axis is 0 gives (0,0),
        // which Move ignores.
        if (input.GetButtonDown("Horizontal")) Move(new Veci2(Sign(input.GetHorizontalRaw()), 0));
        if (input.GetButtonDown("Vertical")) Move(new Veci2(0, Sign(input.GetVerticalRaw())));
        // Checked again because a move runs the button's and the panel's handlers, which can
        // change the panel's state.
        if (!IsControllable()) return;

        if (input.GetSubmitDown())
        {
            var button = mCursor.Current;
            // The press goes to the button's nearest parent panel, or to this panel when it has
            // none.
            if (button != null && button.IsSelectable()) (button.GetPanel() ?? Panel).OnPress(button.gameObject, true);
        }
        else if (input.GetButtonDown("Cancel"))
        {
            // Cancel always reaches this panel's OnPress. With neither a cancel button nor a
            // control named "CloseButton", Cancel does nothing.
            var button = mCancelButton != null ? mCancelButton : FindByName("CloseButton");
            if (button != null && button.IsSelectable()) Panel.OnPress(button.gameObject, true);
        }
    }

    void Move(Veci2 move)
    {
        if (move.x == 0 && move.y == 0) return;
        var from = mCursor.Current;
        // With no usable current button, a move only places the cursor on the first selectable
        // one.
        if (from == null || !from.IsSelectable())
        {
            mCursor.SetCursor(FirstSelectable(), true);
            return;
        }
        // The button handles the move first (a slider steps its value), then the panel, then the
        // default nearest-in-direction move.
        if (from.OnCursorInput(move)) return;
        if (!Panel.OnCursorTryMove(from, move)) mCursor.TryMoveDefaultInList(move, Controls);
    }

    OnPressCaller FindByName(string name)
    {
        foreach (var button in Controls)
        {
            if (button != null && button.name == name) return button;
        }
        return null;
    }

    void UpdateCursorMark()
    {
        if (!mIsMarkSearched)
        {
            mCursorMark = Panel.transform.Find("Cursor");
            mIsMarkSearched = true;
        }
        var current = mCursor.Current;
        if (mCursorMark != null && current != null) mCursorMark.position = Panel.GetButtonAnchorPos(current);
    }

    static int Sign(float v) => v > 0f ? 1 : v < 0f ? -1 : 0;
}
