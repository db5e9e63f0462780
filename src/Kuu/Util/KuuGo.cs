// Turns the GameObjects of components on or off.
using UnityEngine;

public static class KuuGo
{
    public static void Activate(params Component[] comps) => SetActive(comps, true);
    public static void Deactivate(params Component[] comps) => SetActive(comps, false);

    static void SetActive(Component[] comps, bool active)
    {
        if (comps == null) return;
        foreach (var c in comps)
            if (c != null) c.gameObject.SetActive(active);
    }
}
