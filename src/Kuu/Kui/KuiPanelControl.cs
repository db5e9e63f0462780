// Kui: a panel: shows/hides like any KuiComponent and, while shown and stable, lets the player drive its buttons.
using UnityEngine;

public class KuiPanelControl : KuiComponent
{
    KuiPanelManager mManager;

    public KuiPanelManager kuiPanelManager
    {
        get
        {
            // A copied panel must not share the original's manager.
            if (mManager == null || mManager.Panel != this) mManager = new KuiPanelManager(this);
            return mManager;
        }
    }

    protected override void Awake()
    {
        kuiPanelManager.GatherIfNeed();
        base.Awake();
    }

    public virtual void OnShow() { }
    public virtual void OnHide() { }
    public virtual void OnPress(GameObject button, bool isPress) { }
    public virtual void OnHover(GameObject button, bool hover) { }

    /// <summary> True when the panel moved (or kept) the cursor itself; false lets the default move run. </summary>
    public virtual bool OnCursorTryMove(OnPressCaller button_from, Veci2 move) => false;

    /// <summary> Where the cursor mark (a child named "Cursor", if any) sits for a button. </summary>
    public virtual Vector3 GetButtonAnchorPos(OnPressCaller button_selected) => button_selected.transform.position;

    protected override void OnVisibleChanged(bool show)
    {
        if (show)
        {
            OnShow();
            kuiPanelManager.OnPanelShow();
        }
        else
        {
            OnHide();
        }
    }

    protected override bool IsKeepRunning() => IsVisible();
    protected override void OnFrame() => kuiPanelManager.Tick();
}
