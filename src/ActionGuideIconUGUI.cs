/*
 * Renders an icon config with a UGUI Image and Text, and hides both when there is no path or no
 * device.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// アクション キー アイコン UGUIビュー。
/// </summary>
public class ActionGuideIconUGUI : AActionIconView
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text label;

    public override void UpdateView(ActionIconConfig config)
    {
        icon.gameObject.SetActive(config.Image);
        icon.sprite = config.Image ? config.Image : null;
        // Text is shown when the config asks for it or when there is no sprite, so a missing
        // sprite falls back to text.
        label.gameObject.SetActive(config.IsTextVisible || !config.Image);
        label.text = config.IsTextVisible || !config.Image ? config.TextFallback : "";
    }

    public override void UpdateViewEmptyPath()
    {
        icon.gameObject.SetActive(false);
        label.gameObject.SetActive(false);
    }

    public override void UpdateViewDeviceNotFound()
    {
        icon.gameObject.SetActive(false);
        label.gameObject.SetActive(false);
    }
}
