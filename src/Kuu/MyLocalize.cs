// MyLocalize: the localized text sheets (Resources/Localize/<sheet>.tsv, a column per eLanguage) and the language-changed listeners.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Told when the language changes (MyLocalize.ApplyAllLocalizerNow).</summary>
public interface ILanguageChangedListener
{
    void OnLanguageChanged();
}

public static class MyLocalize
{
    static readonly string[] cSheets = { "MainMessage" };
    const string cResourceDir = "Localize/";

    // sheet -> key -> text per language (index = (int)eLanguage)
    static readonly Dictionary<string, Dictionary<string, string[]>> sSheets = new Dictionary<string, Dictionary<string, string[]>>();
    static readonly List<ILanguageChangedListener> sListeners = new List<ILanguageChangedListener>();

    /// <summary>Loads every sheet; false when one is missing or empty.</summary>
    public static bool InitAndLoadAll()
    {
        sSheets.Clear();
        bool ok = true;
        foreach (var sheet in cSheets)
        {
            var asset = Resources.Load<TextAsset>(cResourceDir + sheet);
            var dic = asset != null ? Parse(asset.text) : null;
            if (dic == null || dic.Count == 0)
            {
                Debug.LogError("Localize sheet not found: " + sheet);
                ok = false;
                continue;
            }
            sSheets[sheet] = dic;
        }
        return ok;
    }

    // First line: "Key" then the eLanguage names; one key a line after it, tab separated; "\n" in a text is a line break.
    static Dictionary<string, string[]> Parse(string text)
    {
        var lines = text.Replace("\r", "").Split('\n');
        if (lines.Length == 0) return null;
        var header = lines[0].Split('\t');
        var columns = new int[header.Length];
        for (int c = 1; c < header.Length; c++)
            columns[c] = Enum.TryParse(header[c].Trim(), out eLanguage lang) ? (int)lang : -1;
        var dic = new Dictionary<string, string[]>();
        for (int i = 1; i < lines.Length; i++)
        {
            var cells = lines[i].Split('\t');
            if (cells[0].Length == 0 || cells[0].StartsWith("#")) continue;
            var texts = new string[(int)eLanguage.Length];
            for (int c = 1; c < cells.Length && c < columns.Length; c++)
                if (columns[c] >= 0) texts[columns[c]] = cells[c].Replace("\\n", "\n");
            dic[cells[0]] = texts;
        }
        return dic;
    }

    /// <summary>The save's language; English before a save exists.</summary>
    static eLanguage CurrentLanguage
    {
        get
        {
            var save = GlobalBase.CurrentSaveData;
            return save != null ? save.mLanguage : eLanguage.English;
        }
    }

    static string Find(string sheet, string key)
    {
        if (key == null || !sSheets.TryGetValue(sheet, out var dic) || !dic.TryGetValue(key, out var texts)) return null;
        int lang = (int)CurrentLanguage;
        string s = lang >= 0 && lang < texts.Length ? texts[lang] : null;
        return string.IsNullOrEmpty(s) ? texts[(int)eLanguage.English] : s;
    }

    public static bool ExistsLabelKey(string sheet, string key) => !string.IsNullOrEmpty(Find(sheet, key));

    /// <summary>The text in the current language; a missing key is logged and comes back as the key itself.</summary>
    public static string Get(string sheet, string key)
    {
        var s = Find(sheet, key);
        if (!string.IsNullOrEmpty(s)) return s;
        Debug.LogWarningFormat("Localize key not found: {0}/{1}", sheet, key);
        return key;
    }

    public static void RegisterLanguageChangedListener(ILanguageChangedListener l)
    {
        if (l != null && !sListeners.Contains(l)) sListeners.Add(l);
    }

    public static void UnregisterLanguageChangedListener(ILanguageChangedListener l) => sListeners.Remove(l);

    /// <summary>Tells every registered listener (still alive) that the language changed.</summary>
    public static void ApplyAllLocalizerNow()
    {
        sListeners.RemoveAll(l => l is UnityEngine.Object o && o == null);
        foreach (var l in sListeners.ToArray()) l.OnLanguageChanged();
    }
}
