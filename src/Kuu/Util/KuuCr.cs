// Coroutine helpers.
using System;
using System.Collections;
using UnityEngine;

public static class KuuCr
{
    // Calls proc(elapsed, time) every frame, last with elapsed == time.
    public static IEnumerator For(MonoBehaviour owner, float time, Action<float, float> proc)
    {
        for (float t = 0f; t < time; t += KuuTime.Dt)
        {
            proc(t, time);
            yield return null;
        }
        proc(time, time);
    }

    public static IEnumerator For(MonoBehaviour owner, float time, Action<float> proc) => For(owner, time, (t, _) => proc(t));
}
