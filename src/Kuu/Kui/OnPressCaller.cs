// Kui: a button; a press on it (Submit on the cursor, or Press() as a click) reaches its panel's OnPress.
using UnityEngine;

public class OnPressCaller : KuiComponent
{
    /// <summary> Buttons are up from the start; hiding one takes it off the cursor's way. </summary>
    protected override bool IsShowOnAwake => true;

    /// <summary> The nearest panel in the parents (the panel whose OnPress hears this button). </summary>
    internal KuiPanelControl GetPanel()
    {
        for (var t = transform; t != null; t = t.parent)
        {
            var panel = t.GetComponent<KuiPanelControl>();
            if (panel != null) return panel;
        }
        return null;
    }

    internal bool IsSelectable() => this != null && isActiveAndEnabled && IsVisible();

    /// <summary> Left/right (or any move) taken by the button itself while the cursor is on it. </summary>
    internal virtual bool OnCursorInput(Veci2 move) => false;

    /// <summary>
    /// A click: moves the panel's cursor here and presses, if the panel takes input now (shown, stable,
    /// control enabled). False when the click was not taken.
    /// </summary>
    public bool Press()
    {
        var panel = GetPanel();
        if (panel == null || !IsSelectable() || !panel.kuiPanelManager.IsControllable()) return false;
        panel.kuiPanelManager.GetPanelCursor().SetCursor(this, true);
        panel.OnPress(gameObject, true);
        return true;
    }
}
