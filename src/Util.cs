/*
 * General helpers: a coroutine that runs an action after a delay, a 2D linecast that can skip
 * triggers, a debug-key check and keyword-markup replacement.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class Util
{
    /// <summary>
    /// Adds Time.deltaTime each frame until waitTime is reached, then calls action once; a waitTime
    /// of 0 or less calls it on the first step without yielding. It runs only when started as a
    /// coroutine.
    /// </summary>
    public static IEnumerator DelayAction(float waitTime, System.Action action)
    {
        float timer = 0f;

        while (timer < waitTime)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        action();
    }

    public static RaycastHit2D LineCastCollision(Vector2 start, Vector2 end, LayerMask layermask, bool ignoreTrigger = true)
    {
        // 元に戻すの忘れないこと
        var prev_hit_triggers = Physics2D.queriesHitTriggers;
        // The global queriesHitTriggers flag is changed only when triggers are to be ignored, and
        // its saved value is restored right after the cast.
        if (ignoreTrigger)
        {
            Physics2D.queriesHitTriggers = false;
        }

        var hit = Physics2D.Linecast(start, end, layermask);

        Physics2D.queriesHitTriggers = prev_hit_triggers;//元に戻すこと忘れないように
        // The line is drawn in green for one second whether or not anything was hit.
        Debug.DrawLine(start, end, Color.green, 1.0f);//取りあえず一秒

        return hit;
    }

    public static bool IsInputDebugClear()
    {
        // True when MyInput reports the debug E key.
        return MyInput.gi().GetDebugKey(Key.E);
    }

    /// <summary>
    /// Cached colour tag, built on first use from Cons.cColorKeyWord.
    /// </summary>
    static string cKeyWordReplaceStr;
    static public string ParseKeywordMarkup(string src_str)
    {
        if (string.IsNullOrEmpty(cKeyWordReplaceStr))
        {
            cKeyWordReplaceStr = "<color=#"
                + ColorUtility.ToHtmlStringRGB(KuuColor.GetFromHex24(Cons.cColorKeyWord))
                + ">";
        }
        // For example, "a<kw>b</kw>" becomes "a" + cached colour tag + "b</color>".
        return src_str.Replace("<kw>", cKeyWordReplaceStr).Replace("</kw>", "</color>");
    }
}
