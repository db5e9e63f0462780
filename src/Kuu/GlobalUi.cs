// GlobalUi: the global canvas kept with Global (child "UiRootGlobal" of the Global object) and its wipe cover.
using UnityEngine;
using UnityEngine.UI;

public class GlobalUi : CacheBehaviour
{
    const string cCanvasRootName = "UiRootGlobal";
    const string cWipeName = "Wipe";

    CacheBehaviour mCanvasRoot;

    /// <summary>The CacheBehaviour on the global canvas root (it holds "OverlayPanel" and optionally the "Wipe" image).</summary>
    public CacheBehaviour GetCanvasRoot()
    {
        if (mCanvasRoot == null)
        {
            var t = transform.Find(cCanvasRootName);
            if (t == null)
            {
                Debug.LogErrorFormat(this, "GlobalUi: no child [{0}] under {1}", cCanvasRootName, name);
                return null;
            }
            mCanvasRoot = t.GetComponent<CacheBehaviour>();
            if (mCanvasRoot == null) mCanvasRoot = t.gameObject.AddComponent<CacheBehaviour>();
        }
        return mCanvasRoot;
    }

    /// <summary>0: scene visible, 1: fully covered. Drives the alpha of the optional "Wipe" image.</summary>
    internal void SetWipeRate(float rate)
    {
        var root = transform.Find(cCanvasRootName);
        var wipe = root != null ? root.Find(cWipeName) : null;
        var image = wipe != null ? wipe.GetComponent<Image>() : null;
        if (image == null) return;
        var c = image.color;
        c.a = rate;
        image.color = c;
        wipe.gameObject.SetActive(rate > 0f);
    }
}
