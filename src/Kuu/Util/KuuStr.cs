// String helpers: name suffixes and <tag> markup split into plain text plus tag positions.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class KuuStr
{
    public static bool TryGetSuffix(string str, string prefix, out string suffix)
    {
        if (str != null && str.StartsWith(prefix))
        {
            suffix = str.Substring(prefix.Length);
            return true;
        }
        suffix = null;
        return false;
    }

    public static string GetSuffix(string str, string prefix)
    {
        if (TryGetSuffix(str, prefix, out var suffix)) return suffix;
        Debug.LogError($"[{str}] does not start with [{prefix}]");
        return string.Empty;
    }

    // "<b>ab</b>c" -> "abc" and tags [(0,"<b>"), (2,"</b>")], keyed by the position in the plain text.
    public static void ParseHtmlMarkup(ref string str, ref List<KeyValuePair<int, string>> tags, string markup)
    {
        tags ??= new List<KeyValuePair<int, string>>();
        tags.Clear();
        var sb = new StringBuilder();
        for (int i = 0; i < markup.Length; i++)
        {
            int end;
            if (markup[i] == '<' && (end = markup.IndexOf('>', i + 1)) > i)
            {
                tags.Add(new KeyValuePair<int, string>(sb.Length, markup.Substring(i, end - i + 1)));
                i = end;
            }
            else
            {
                sb.Append(markup[i]);
            }
        }
        str = sb.ToString();
    }

    // "<color=#fff>" -> "color", false; "</b>" -> "b", true.
    public static void ParseHtmlTag(ref string tag_name, ref bool is_end_tag, string tag)
    {
        var s = tag.Trim().TrimStart('<').TrimEnd('>').Trim();
        is_end_tag = s.StartsWith("/");
        if (is_end_tag) s = s.Substring(1).TrimStart();
        int cut = s.IndexOfAny(new[] { '=', ' ' });
        tag_name = cut < 0 ? s : s.Substring(0, cut);
    }

    public static string ToEndTag(string tag) => "</" + tag + ">";
}
