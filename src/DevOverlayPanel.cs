/*
 * Panel holding a version label and meta info that deactivates its own object in Awake, after the
 * base setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevOverlayPanel : KuiPanelControl
{
    [SerializeField, Child("VersionLabel", true)]
    Text mVersionLabel;

    [SerializeField]
    MetaInfoDev mMetaInfoDev;

    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
    }
}
