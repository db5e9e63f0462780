// Kui: the button a panel's cursor is on; moves it by direction and tells the panel OnHover.
using System.Collections.Generic;
using UnityEngine;

public class KuiPanelCursor
{
    const float cEps = 0.001f;

    readonly KuiPanelManager mManager;

    internal KuiPanelCursor(KuiPanelManager manager)
    {
        mManager = manager;
    }

    internal OnPressCaller Current { get; private set; }

    /// <summary> Puts the cursor on a button; with isNotify the panel hears OnHover(old, false) and OnHover(new, true). </summary>
    public void SetCursor(OnPressCaller button, bool isNotify)
    {
        var old = Current;
        Current = button;
        if (!isNotify) return;
        var panel = mManager.Panel;
        if (old != null && old != button) panel.OnHover(old.gameObject, false);
        if (button != null) panel.OnHover(button.gameObject, true);
    }

    /// <summary> Re-reads mPointControlls: a cursor left off them goes to the first usable one. </summary>
    public void RefleshCtrlButtons()
    {
        var list = mManager.Controls;
        if (Current == null || !list.Contains(Current) || !Current.IsSelectable()) SetCursor(mManager.FirstSelectable(), true);
    }

    /// <summary>
    /// Moves to the nearest usable button of the list in the direction of move; when the buttons have no
    /// layout (all at one point), to the next one in list order. False when there is none.
    /// </summary>
    public bool TryMoveDefaultInList(Veci2 move, IList<OnPressCaller> list)
    {
        var to = FindNext(Current, move, list);
        if (to == null) return false;
        SetCursor(to, true);
        return true;
    }

    static OnPressCaller FindNext(OnPressCaller from, Veci2 move, IList<OnPressCaller> list)
    {
        if (list == null || (move.x == 0 && move.y == 0)) return null;
        int start = from == null ? -1 : list.IndexOf(from);
        if (from != null)
        {
            Vector3 pos = from.transform.position;
            OnPressCaller best = null;
            float best_score = float.MaxValue;
            bool is_flat = true;
            foreach (var button in list)
            {
                if (button == null || button == from || !button.IsSelectable()) continue;
                var d = button.transform.position - pos;
                if (Mathf.Abs(d.x) > cEps || Mathf.Abs(d.y) > cEps) is_flat = false;
                float along = d.x * move.x + d.y * move.y;
                float score = along + 2f * Mathf.Abs(d.x * move.y - d.y * move.x);
                if (along > cEps && score < best_score)
                {
                    best = button;
                    best_score = score;
                }
            }
            if (best != null || !is_flat) return best;
        }

        // No layout: right/down go forward in the list, left/up back.
        int step = move.x != 0 ? move.x : -move.y;
        if (start < 0) step = 1;
        for (int i = start + step; i >= 0 && i < list.Count; i += step)
        {
            if (list[i] != null && list[i] != from && list[i].IsSelectable()) return list[i];
        }
        return null;
    }
}
